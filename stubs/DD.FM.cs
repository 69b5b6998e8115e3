// Stand-in for the DTM framework's functions manager (DD.FM) and GUI manager: message boxes and functional properties
// are recorded in the kernel's journal; a complex dialog box is found by its class name, built, laid out and given its
// user data, shown modally only when the host asks for windows, and answers what was clicked (1 for OK). Without
// windows, a test may click it through OnDialog; else no dialog box is built and the description's answer is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ArchitectureLayer.Architecture;
using DD.FM.Architecture;
using GUILibraryInterfaces.DialogBox;

namespace DD.FM
{
    public enum MsgIco { Information, Warning, Error }

    public enum MsgStyle { Message, CriticalMessage }

    public enum MsgBt { Ok, OkCancel }

    public class MsgConf
    {
        public MsgConf(MsgIco icon, MsgStyle style, MsgBt buttons, string header)
        {
            Icon = icon;
            Style = style;
            Buttons = buttons;
            Header = header;
        }

        public MsgIco Icon { get; }
        public MsgStyle Style { get; }
        public MsgBt Buttons { get; }
        public string Header { get; }
    }
}

namespace DD.FM.Architecture
{
    using DD.FM;

    public interface IFunctionsProvider
    {
        void DisplayMessageDialogBox(MsgConf configuration, List<string> messages);
        object[] DisplayComplexDialogBox(string dialogBoxId, params object[] userData);
        object[] DisplayComplexDialogBoxNoBorder(string dialogBoxId, params object[] userData);
    }

    public class FunctionsManagerBrick : IFunctionsProvider
    {
        readonly Kernel kernel;

        public FunctionsManagerBrick(Kernel kernel) { this.kernel = kernel; }

        /// <summary>Show dialog boxes in real windows (the host asks for it).</summary>
        public bool ShowWindows { get; set; }
        /// <summary>Called with each dialog box built while no window is shown (a test clicks it here).</summary>
        public Action<PSDialogBoxGeneric> OnDialog { get; set; }
        /// <summary>The answers of the dialog boxes that no window gave, by dialog box id.</summary>
        public Dictionary<string, object[]> Answers { get; } = new Dictionary<string, object[]>();

        public void DisplayMessageDialogBox(MsgConf configuration, List<string> messages)
        {
            kernel.Record("message " + configuration.Icon + " " + configuration.Header + ": " + Kernel.Format(messages));
        }

        public object[] DisplayComplexDialogBoxNoBorder(string dialogBoxId, params object[] userData) { return DisplayComplexDialogBox(dialogBoxId, userData); }

        public object[] DisplayComplexDialogBox(string dialogBoxId, params object[] userData)
        {
            kernel.Record("dialog " + dialogBoxId + ": " + Kernel.Format(userData));
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == dialogBoxId && typeof(PSDialogBoxGeneric).IsAssignableFrom(t));
            object[] answer;
            Answers.TryGetValue(dialogBoxId, out answer);
            if (type == null || !ShowWindows && OnDialog == null) return answer;
            var dialog = (PSDialogBoxGeneric)Activator.CreateInstance(type);
            dialog.BuildLayout(dialogBoxId);
            dialog.SetUserData(userData);
            if (ShowWindows)
            {
                using (var form = new Form { Text = dialog.Title ?? dialogBoxId, ClientSize = dialog.Size, StartPosition = FormStartPosition.CenterScreen })
                {
                    dialog.Dock = DockStyle.Fill;
                    form.Controls.Add(dialog);
                    form.ShowDialog();
                }
                return new object[] { dialog.Result ?? 0 };
            }
            if (OnDialog != null) OnDialog(dialog);
            return dialog.Result != null ? new object[] { dialog.Result } : answer;
        }
    }
}

namespace GUIManager.Architecture
{
    public class GUIManagerBrick
    {
        readonly Kernel kernel;

        public GUIManagerBrick(Kernel kernel) { this.kernel = kernel; }

        public void SetFunctionalProperty(string propertyId, params object[] values)
        {
            kernel.Record("property " + propertyId + ": " + Kernel.Format(values));
        }
    }
}
