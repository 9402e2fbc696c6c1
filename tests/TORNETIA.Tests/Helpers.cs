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
    /// WinForms timer of the test's thread ticks inside the dialog's own message loop. Message
    /// boxes are noted and closed; any other dialog is handed to answer, from the message loop
    /// so that a message box it raises can be closed in turn.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        private static readonly FieldInfo MessageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        private readonly Timer m_timer = new Timer();
        private bool m_answering;
        /// <summary>Caption and text of each message box.</summary>
        public readonly List<string> Seen = new List<string>();

        public Dialogs(Action<Form> answer = null)
        {
            m_timer.Interval = 50;
            m_timer.Tick += (sender, e) =>
            {
                List<Form> open = Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList();
                List<Form> boxes = open.Where(MessageText.DeclaringType.IsInstanceOfType).ToList();
                foreach (Form box in boxes)
                {
                    Seen.Add(box.Text + ": " + MessageText.GetValue(box));
                    box.Close();
                }
                Form dialog = open.LastOrDefault(f => !boxes.Contains(f));
                if (boxes.Count == 0 && dialog != null && answer != null && !m_answering)
                {
                    m_answering = true;
                    dialog.BeginInvoke((Action)(() => { answer(dialog); m_answering = false; }));
                }
            };
            m_timer.Start();
        }

        /// <summary>Types path into a file dialog and presses its Open or Save button.</summary>
        public static void ChooseFile(Form dialog, string path)
        {
            // Mono's file dialog falls back on the desktop folder and refuses to go on without it.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            // Mono's file dialog makes thumbnails of the pictures it lists on a thread that waits on
            // this one while holding a lock that closing the dialog takes: let it finish first.
            for (int i = 0; i < 30; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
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
    /// The Printer folder beside the program, which XSupportPrinter reads. Under the test host the
    /// program is the SDK's testhost, so this fills that folder with the definitions built beside
    /// the tests (and those a test writes), and takes them away again.
    /// </summary>
    sealed class PrinterFolder : IDisposable
    {
        public static readonly string Folder = Path.Combine(Application.StartupPath, "Printer");
        private static readonly string Built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printer");
        private readonly bool m_created = !Directory.Exists(Folder);
        private readonly List<string> m_written = new List<string>();

        public PrinterFolder()
        {
            Directory.CreateDirectory(Folder);
            if (Path.GetFullPath(Folder) != Path.GetFullPath(Built))
            {
                foreach (string file in Directory.GetFiles(Built, "*.xml"))
                {
                    Write(Path.GetFileName(file), File.ReadAllText(file));
                }
            }
        }

        public void Write(string name, string xml)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, xml);
            m_written.Add(path);
        }

        public void Dispose()
        {
            m_written.ForEach(File.Delete);
            if (m_created)
            {
                Directory.Delete(Folder);
            }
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
