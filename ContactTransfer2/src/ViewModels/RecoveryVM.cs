/*
 * Lets the user resume or abandon an interrupted transfer job held in Statics.CurrentJob. The
 * constructor wires both commands, but each relies on _mainVM, which only OnInit sets, so OnInit
 * must run before either button is used. Cancel asks the data client to clean up the job, blanks
 * the stored job ID outside test mode and returns to Home. Resume picks the receive or upload
 * screen from Statics.LastJobType and opens it with Recover set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
	public class RecoveryVM : ViewBaseVM, IBaseVM
	{
		MainPageVM _mainVM;

		public RecoveryVM()
		{
			ResumeCmd = new AsyncCommand<Button>(ResumeAsync);
			CancelCmd = new AsyncCommand<Button>(CancelAsync);
		}

		async Task CancelAsync(object sender)
		{
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender);

            // The cleanup result is only logged; navigation to Home happens whether or not it
            // succeeded.
            bool deleted = await CVDataClient.CleanupJob(Statics.CurrentJob.JobID.ToString());
            Utilities.Log("Clean Up Job: " + deleted);
            if(!Constants.TestMode)
                await SecureStorage.SetAsync(Constants.SS.CurrentJobID.ToString(), "");
            _mainVM.GotoViewModel(new HomeVM());
        }

		Views.Components.RecoveryView _view;
		public IAsyncCommand<Button> ResumeCmd { get; set; }
		public IAsyncCommand<Button> CancelCmd { get; set; }

		public View CreateView()
		{
			_view = new Views.Components.RecoveryView(this);
			return _view;
		}

		public void OnBack(MainPageVM mainVM)
		{
			throw new NotImplementedException();
		}

		public void OnInit(MainPageVM mainVM)
		{
			// Both nav buttons are disabled, so the screen is left only through Resume or Cancel.
			mainVM._Page.MainNav.EnableNext(false);
			mainVM._Page.MainNav.EnableBack(false);
			_mainVM = mainVM;
			ViewName = "Recovery";
			ViewMeta = "";
			StartTime = DateTime.Now;
		}

		public void OnNext(MainPageVM mainVM)
		{
			throw new NotImplementedException();
		}


		async Task ResumeAsync(object sender)
		{
			if (sender != null)
				Utilities.PreventButtonClickFor((Button)sender);
			var job = Statics.CurrentJob;

			// A LastJobType other than 'R' or 'S' matches no case, and the command then does
			// nothing.
			switch (Statics.LastJobType)
			{
				case 'R':
					_mainVM.GotoViewModel(new ReceiveFilesVM() { SenderVM = null, Recover = true });
					break;
				case 'S':
					// Lists the keys already on the server under job.Folder and marks a job file
					// Uploaded when one key equals its ServerFulldPath; a null Size becomes 0.
					// Example: for 3 job files whose server paths include 2 of the listed keys,
					// Statics.Files holds 3 entries, 2 of them marked Uploaded.
					var uploaded = await AmazonS3Utils.GetFilesListAsync(job.Folder);
                    Statics.Files = new ObservableCollection<FileVM>(job.Files.Select(x => new FileVM()
                    {
                        Uploaded = uploaded.Any(y => y.Key == x.ServerFulldPath),
                        File = new File() { Path = x.DeviceFullPath, Size = x.Size.GetValueOrDefault() }
                    }).ToList());
                    Utilities.Log("Recovering Send job with " + Statics.Files.Count + " files remainig");
					_mainVM.GotoViewModel(new UploadFilesVM() { SenderVM = null, Recover = true });
					break;
			}
		}
	}
}
