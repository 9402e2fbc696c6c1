using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The tests share ports, dialogs and the current folder: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORNETIA.Tests
{
    /// <summary>
    /// Answers the modal dialogs that the code under test opens, so no test waits on one: a
    /// WinForms timer of the test's thread ticks inside the dialog's own message loop.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        private readonly Timer m_timer = new Timer();
        /// <summary>Caption and text of each dialog answered.</summary>
        public readonly List<string> Seen = new List<string>();

        public Dialogs(Action<Form> answer = null)
        {
            m_timer.Interval = 50;
            m_timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Seen.Add(form.Text + ": " + text?.GetValue(form));
                    (answer ?? (f => f.Close()))(form);
                }
            };
            m_timer.Start();
        }

        /// <summary>Types path into a file dialog and presses its Open or Save button.</summary>
        public static void ChooseFile(Form dialog, string path)
        {
            List<Control> controls = All(dialog).ToList();
            controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            controls.OfType<Button>().First(b => b.Text.Contains("Save") || b.Text.Contains("Open")).PerformClick();
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                {
                    yield return child;
                }
            }
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }

    /// <summary>
    /// A printer that takes a connection on port 9100 and never answers. It listens on ::1, which
    /// the stand-in printer (IPv4) leaves free.
    /// </summary>
    sealed class SilentPrinter : IDisposable
    {
        public const string Address = "::1";
        private readonly TcpListener m_listener = new TcpListener(IPAddress.IPv6Loopback, 9100);

        public SilentPrinter()
        {
            m_listener.Start();
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }

    /// <summary>
    /// Runs a test in a folder of its own as the current folder, where the cfg files are read
    /// and the logs and dumps written.
    /// </summary>
    sealed class WorkFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tornetia-" + Guid.NewGuid().ToString("N"));
        private readonly string m_previous = Environment.CurrentDirectory;

        public WorkFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string File(string name, string text = null)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (text != null)
            {
                System.IO.File.WriteAllText(path, text);
            }
            return path;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_previous;
            Directory.Delete(Path, true);
        }
    }
}
