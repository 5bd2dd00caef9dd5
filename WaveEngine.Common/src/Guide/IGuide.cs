/*
 * Platform dialogs and trial-mode queries, on a disposable object. Keyboard input and message
 * boxes come in two forms: a Begin/End pair, where End takes the IAsyncResult that Begin returned,
 * and Task-returning calls that give the result directly.
 */
using System;
using System.Threading.Tasks;

namespace WaveEngine.Common.Guide
{
    public interface IGuide : IDisposable
    {
        bool IsTrialMode { get; }

        bool IsVisible { get; }

        bool SimulateTrialMode { get; set; }

        void ShowWebBrowser(Uri url);

        IAsyncResult BeginShowKeyboardInput(string title, string text, string defaultText, AsyncCallback callback, object state);

        string EndShowKeyboardInput(IAsyncResult result);

        IAsyncResult BeginShowMessageBox(string title, string text, AsyncCallback callback);

        int? EndShowMessageBox(IAsyncResult result);

        Task<bool> ShowMessageBoxAsync(string title, string description);

        Task<string> ShowTextDialogBoxAsync(string title, string description, string defaultText);
    }
}
