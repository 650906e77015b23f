/*
 * The three modes the project management code can run in.
 */
namespace Elvadex.ProjectManagement {
    public enum OperationMode {
        Production,
        Testing,
        Development
    }
}
