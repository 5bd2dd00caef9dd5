/*
 * Desktop version of the engine's guide. Trial mode, visibility and simulated trial mode all
 * report true, and the setter ignores its value. URLs open with the system's default handler. The
 * message box runs on a worker task and yields true only when OK is chosen. The text dialog
 * completes at once with null.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
namespace WaveEngine.Adapter.Guide
{
	public partial class Guide : WaveEngine.Common.Guide.IGuide
	{
		public bool IsTrialMode
		{
			get
			{
				return true;
			}
		}
		public bool IsVisible
		{
			get
			{
				return true;
			}
		}
		public bool SimulateTrialMode
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
		public void ShowWebBrowser(System.Uri url)
		{
			System.Diagnostics.Process.Start(url.ToString());
		}
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
		public async Task<bool> ShowMessageBoxAsync(string title, string description)
		{
			bool buttonClicked = await Task.Run(() =>
			{
				var result = MessageBox.Show(description, title, MessageBoxButton.OKCancel);
				return result == MessageBoxResult.OK;
			});
			return buttonClicked;
		}
		public Task<string> ShowTextDialogBoxAsync(string title, string description, string defaultText)
		{
			return Task.FromResult<string>(null);
		}
	}
}
