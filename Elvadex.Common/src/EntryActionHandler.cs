/*
 * Abstract base for actions on a list entry. Its methods do nothing by default, GetEntryName
 * returns null and isSuccess returns true, so subclasses override only what they support.
 */
namespace Elvadex.Common
{
    public abstract class EntryActionHandler
    {
        public virtual string GetEntryName()
        {
            return null;
        }

        public virtual void EditEntry()
        {
        }

        public virtual void MoveEntryUp()
        {
        }

        public virtual void MoveEntryDown()
        {
        }

        public virtual void DeleteEntry()
        {
        }

        public virtual bool isSuccess
        {
            get
            {
                return true;
            }
        }
    }
}
