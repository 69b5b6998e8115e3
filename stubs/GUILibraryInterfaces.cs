// Stand-in for the DTM framework's GUILibraryInterfaces: the WinForms bases of the dialog boxes that the
// functions manager builds by class name. Plain UserControls; CloseDialogBox keeps the answer (1 for OK).
using System;
using System.Windows.Forms;

namespace GUILibraryInterfaces.Common
{
    public class PropertyModel
    {
        public enum OperationValue { NONE, Get, Set }

        public string AttributeName { get; set; }
        public string AttributeType { get; set; }
        public OperationValue Operation { get; set; }
    }
}

namespace GUILibraryInterfaces.DialogBox
{
    using GUILibraryInterfaces.Common;

    public enum DialogBoxStyle { GenericDBF, StandardDBF }

    public class PSDialogBoxGeneric : UserControl
    {
        public PropertyModel PSBackColor { get; } = new PropertyModel();
        public PropertyModel PSVisible { get; } = new PropertyModel();
        public PropertyModel PSWidgetIdentifer { get; } = new PropertyModel();
        public bool ShowTitleBar { get; set; }
        public string Title { get; set; }
        public DialogBoxStyle DialogBoxStyle { get; set; }
        public object[] UserData { get; private set; }

        /// <summary>The answer once the box is closed (1 for OK), null while open.</summary>
        public object Result { get; private set; }

        public virtual void BuildLayout(string context) { }

        public virtual void SetUserData(params object[] userData) { UserData = userData; }

        public void CloseDialogBox() { CloseDialogBox(1); }

        public void CloseDialogBox(object result)
        {
            Result = result;
            FindForm()?.Close();
        }
    }

    public class CommandBar : FlowLayoutPanel
    {
        public Button buttonOK = new Button { Text = "OK" };

        public CommandBar()
        {
            Dock = DockStyle.Bottom;
            AutoSize = true;
            FlowDirection = FlowDirection.RightToLeft;
            Controls.Add(buttonOK);
        }
    }

    public class PSDialogBoxStandard : PSDialogBoxGeneric
    {
        public CommandBar CommandBar { get; } = new CommandBar();

        public PSDialogBoxStandard()
        {
            Controls.Add(CommandBar);
            CommandBar.buttonOK.Click += (sender, e) => CloseDialogBox();
        }
    }
}
