using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanviRa.Tests
{
    /// <summary>
    /// Drives a shown MainForm through its controls. Dialogs that open on top of it are handled by
    /// a timer: Answer may take them, otherwise their caption is recorded and they are closed.
    /// </summary>
    public sealed class Ui : IDisposable
    {
        public readonly MainForm Form = new MainForm();
        public readonly List<string> Captions = new List<string>();
        public Func<Form, bool> Answer = dialog => false;
        private readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };

        public Ui()
        {
            closer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (dialog == Form || !dialog.Visible || Answer(dialog))
                        continue;
                    Captions.Add(dialog.Text);
                    dialog.Close();
                }
            };
            closer.Start();
            Form.Show();
            Pump(100);
        }

        public T Get<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public static T Get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Raises LostFocus as leaving the box would, through the handlers the form attached.
        /// </summary>
        public static void Leave(Control control)
        {
            typeof(Control).GetMethod("OnLostFocus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        public void Pump(int milliseconds)
        {
            Until(() => false, milliseconds);
        }

        public bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (condition())
                    return true;
                Thread.Sleep(10);
            }
            return condition();
        }

        public void Dispose()
        {
            closer.Stop();
            Form.Dispose();
        }
    }
}
