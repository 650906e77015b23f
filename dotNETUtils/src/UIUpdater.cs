/*
 * Runs an action on the thread that owns a control: other threads go through Control.Invoke and
 * wait for it, while the owning thread calls it directly.
 */
using System;
using System.Windows.Forms;

namespace dotNETUtils
{
    public class UIUpdater
    {
        private Control internalControl;
        public UIUpdater(Control control)
        {
            internalControl = control;
        }
        
        public void Invoke(Action action)
        {
            if (internalControl.InvokeRequired)
            {
                internalControl.Invoke(action);
                return;
            }
            
            action.Invoke();
        }
    }
}
