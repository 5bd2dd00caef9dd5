using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using WaveEngine.Common.Guide;

namespace WaveEngine.Adapter.Guide
{
    /// <summary>
    /// Desktop guide: message boxes through Windows Forms (Mono's on Linux). The desktop build
    /// always reports trial mode and visible, and has no text input dialog.
    /// </summary>
    public class Guide : IGuide
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Guide"/> class.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        public Guide(Adapter adapter)
        {
        }

        public bool IsTrialMode
        {
            get { return true; }
        }

        public bool IsVisible
        {
            get { return true; }
        }

        public bool SimulateTrialMode
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Opens the URL with the desktop's default handler.
        /// </summary>
        public void ShowWebBrowser(Uri url)
        {
            Process.Start(url.ToString());
        }

        public IAsyncResult BeginShowKeyboardInput(string title, string text, string defaultText, AsyncCallback callback, object state)
        {
            return Continue(this.ShowTextDialogBoxAsync(title, text, defaultText), callback);
        }

        public string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }

        public IAsyncResult BeginShowMessageBox(string title, string text, AsyncCallback callback)
        {
            return Continue(this.ShowMessageBoxAsync(title, text), callback);
        }

        /// <summary>
        /// Gives the index of the button pressed: 0 for OK; null when cancelled.
        /// </summary>
        public int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<bool>)result).Result ? 0 : (int?)null;
        }

        /// <summary>
        /// Shows the box off the calling thread; true only when OK is pressed.
        /// </summary>
        public Task<bool> ShowMessageBoxAsync(string title, string description)
        {
            return Task.Run(() => MessageBox.Show(description, title, MessageBoxButtons.OKCancel) == DialogResult.OK);
        }

        /// <summary>
        /// No text dialog exists on desktop; the task completes at once with null.
        /// </summary>
        public Task<string> ShowTextDialogBoxAsync(string title, string description, string defaultText)
        {
            return Task.FromResult<string>(null);
        }

        public void Dispose()
        {
        }

        private static Task<T> Continue<T>(Task<T> task, AsyncCallback callback)
        {
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }

            return task;
        }
    }
}
