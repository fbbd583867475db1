/*
 * Event data for a toolbar button click, holding the clicked button given to the constructor.
 */
using System;

namespace Beldavia.Windows.Forms
{
    public class ToolBarButtonClickEventArgs : EventArgs
    {
        private ToolBarButton _button;
        
        public ToolBarButton Button
        {
            get { return _button; }
        }

        public ToolBarButtonClickEventArgs(ToolBarButton button)
        {
            _button = button;
        }
    }
}
