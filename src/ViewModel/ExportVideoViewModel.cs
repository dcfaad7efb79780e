/*
 * Turns a project's photos into an animated GIF in isolated storage and exposes the export's
 * progress through Mode (details, exporting, error, confirmation). An InitExportVideoMessage
 * refreshes the file size estimate and shows the details state. StartCommand opens the output file
 * and the encoder, and ProcessNextItem then converts one photo per BackgroundWorker, starting the
 * next only from the previous worker's completion handler. FinishJob adds a credits frame, closes
 * the file and records its name, size and date on the project. The upload commands hand the
 * project to another view model and navigate to its page.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using Gif.Components;
using GalaSoft.MvvmLight.Command;
using Microsoft.Phone.Controls;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Infra;
using Timelapse2.Messages;
using Timelapse2.Helpers;

namespace Timelapse2.ViewModel
{
	public class ExportVideoViewModel : ProjectCentricViewModelBase
	{
		public ExportVideoViewModel()
		{
			AvailableSizes = ExportVideoSize.GetSizes();
			// Index 1 is 240x180. Setting it through the property also runs RecalculateFileSize,
			// which returns early because Project is not yet set.
			SelectedSize = AvailableSizes[1];

			if (IsInDesignMode)
			{
				Mode = ExportVideoMode.Details;
				ExportingMessage = "Exporting frame 5 of 110";
				TimeRemainingMessage = "Time remaining: 00:05:10";
				ExistingExportMessage = "On December 24 you have exported this timelapse into animated GIF file.";
				EstimatedFileSize = "5.8Mb - 6.4Mb";
			}
			else
			{
				// The estimate is recomputed on each init message because the project, and with it
				// the photo count, can differ between visits.
				Messenger.Default.Register<InitExportVideoMessage>(this, m =>
				{
					RecalculateFileSize();
					Mode = ExportVideoMode.Details;
				});

				StartCommand = new RelayCommand(Start);

				SendErrorReport = new RelayCommand(() =>
														{
															// ErrorMessage holds the full exception text
															// captured when a frame failed.
															Dispatcher(() => Helpers.Utilities.SubmitErrorReport("Hi, I encountered this error while exporting my timelapse into animated gif.", ErrorMessage));
														});

				GotoSkydriveUpload = new RelayCommand(() =>
				{
					// The project is assigned to the upload view model before the navigation
					// message is sent, so the target page's view model already holds it on
					// arrival.
					ViewModelLocator.UploadVideoToSkyDriveStatic.Project = Project;
					Messenger.Default.Send(new GoToPageMessage("/UploadVideoToSkyDrive.xaml"));
				});

				GotoAzureUpload = new RelayCommand(() =>
				{
					ViewModelLocator.UploadVideoToAzureStatic.Project = Project;
					Messenger.Default.Send(new GoToPageMessage("/UploadVideoToAzure.xaml"));
				});
			}
		}

		public const string EstimatedFileSizePropertyName = "EstimatedFileSize";
		private string _estimatedFileSize = "";

		public string EstimatedFileSize
		{
			get
			{
				return _estimatedFileSize;
			}
			set
			{
				if (_estimatedFileSize == value)
				{
					return;
				}

				_estimatedFileSize = value;
				RaisePropertyChanged(EstimatedFileSizePropertyName);
			}
		}

		private void RecalculateFileSize()
		{
			if (Project == null)
			{
				return;
			}

			// The estimate assumes 0.7 to 0.9 bytes per pixel per frame. For example, 240x180 is
			// 43,200 pixels; with 100 photos that is 4,320,000 bytes, which prints as "2.9Mb to
			// 3.7Mb".
			var unitSize = SelectedSize.Height * SelectedSize.Width;

			var projectSize = unitSize * Project.PhotosCount;

			var minSize = projectSize * 0.7 / 1024 / 1024;
			var maxSize = projectSize * 0.9 / 1024 / 1024;
			
			EstimatedFileSize = String.Format("{0:0.0}Mb to {1:0.0}Mb", minSize, maxSize);
		}

		public List<ExportVideoSize> AvailableSizes
		{
			get { return _availableSizes; }
			set { if (_availableSizes != value) { _availableSizes = value; RaisePropertyChanged(AvailableSizesPropertyName); }}
		}

		public ExportVideoSize SelectedSize
		{
			get { return _selectedSize; }
			// Choosing another size refreshes the estimate shown in the details state right away.
			set { if (_selectedSize != value) { _selectedSize = value; RecalculateFileSize(); RaisePropertyChanged(SelectedSizePropertyName); }}
		}

		public ExportVideoMode Mode
		{
			get { return _mode; }
			set
			{
				if (_mode == value)
				{
					return;
				}

				_mode = value;

				// The four IsMode flags are derived from Mode and have no setters, so every Mode
				// change raises them too so that bindings re-read them.
				RaisePropertyChanged(ModePropertyName);
				RaisePropertyChanged(IsModeDetailsPropertyName);
				RaisePropertyChanged(IsModeExportingPropertyName);
				RaisePropertyChanged(IsModeErrorExportingPropertyName);
				RaisePropertyChanged(IsModeConfirmationPropertyName);
			}
		}

		public bool IsModeDetails
		{
			get { return Mode == ExportVideoMode.Details; }
		}

		public bool IsModeExporting
		{
			get { return Mode == ExportVideoMode.Exporting; }
		}

		public bool IsModeErrorExporting
		{
			get { return Mode == ExportVideoMode.ErrorExporting; }
		}

		public bool IsModeConfirmation
		{
			get { return Mode == ExportVideoMode.Confirmation; }
		}

		public int FrameCurrent
		{
			get { return _frameCurrent; }
			set { if (_frameCurrent != value) { _frameCurrent = value; RaisePropertyChanged(FrameCurrentPropertyName); }}
		}

		public int FramesTotal
		{
			get { return _framesTotal; }
			set { if (_framesTotal != value) { _framesTotal = value; RaisePropertyChanged(FramesTotalPropertyName); }}
		}

		public string ExistingExportMessage
		{
			get
			{
				// A value set from outside, such as the design-time text, takes priority.
				// Otherwise the text is rebuilt from Project on every read, and the setter raises
				// no change notification.
				if (!string.IsNullOrEmpty(_ExistingExportMessage))
				{
					return _ExistingExportMessage;
				}
				
				if (!Project.HasExportedGif)
				{
					return "";
				}
				// When GetPrettyDate returns null, the date falls back to the month-day pattern
				// "M", giving text such as "On December 24".
				var whenExported = Utilities.GetPrettyDate(Project.ExportedGifCreated) ?? ("On " + Project.ExportedGifCreated.Value.ToString("M"));

				// "##.##" prints up to two decimals and no leading zero, so 6.437 shows as 6.44
				// and 0.5 shows as .5.
				return string.Format("{0} you have exported this timelapse into animated GIF file ({1:##.##}Mb).", 
					whenExported,
					Project.ExportedGifSize);
			}
			set { _ExistingExportMessage = value; }
		}

		public string ExportingMessage
		{
			get { return _exportingMessage; }
			set { if (_exportingMessage != value) { _exportingMessage = value; RaisePropertyChanged(ExportingMessagePropertyName); }}
		}

		public string ConfirmationMessage
		{
			get { return _confirmationMessage; }
			set { if (_confirmationMessage != value) { _confirmationMessage = value; RaisePropertyChanged(ConfirmationMessagePropertyName); }}
		}

		public string TimeRemainingMessage
		{
			get { return _timeRemainingMessage; }
			set { if (_timeRemainingMessage != value) { _timeRemainingMessage = value; RaisePropertyChanged(TimeRemainingMessagePropertyName); }}
		}

		public bool IsUploadingToAzureEnabled
		{
			get { return _isUploadingToAzureEnabled; }
			set { if (_isUploadingToAzureEnabled != value) { _isUploadingToAzureEnabled = value; RaisePropertyChanged(IsUploadingToAzureEnabledPropertyName); } }
		}

		public ICommand StartCommand { get; set; }
		public ICommand GotoSkydriveUpload { get; set; }
		public ICommand GotoAzureUpload { get; set; }
		public ICommand SendErrorReport { get; set; }

		/// <summary>
		/// Full exception text of the frame that failed, sent by SendErrorReport.
		/// </summary>
		string ErrorMessage;
		List<ExportVideoSize> _availableSizes;
		ExportVideoSize _selectedSize;
		public const string AvailableSizesPropertyName = "AvailableSizes";
		public const string SelectedSizePropertyName = "SelectedSize";

		public const string ModePropertyName = "Mode";
		public const string IsModeDetailsPropertyName = "IsModeDetails";
		public const string IsModeExportingPropertyName = "IsModeExporting";
		public const string IsModeErrorExportingPropertyName = "IsModeErrorExporting";
		public const string IsModeConfirmationPropertyName = "IsModeConfirmation";

		public const string FrameCurrentPropertyName = "FrameCurrent";
		public const string FramesTotalPropertyName = "FramesTotal";
		public const string ExportingMessagePropertyName = "ExportingMessage";
		public const string ConfirmationMessagePropertyName = "ConfirmationMessage";
		public const string TimeRemainingMessagePropertyName = "TimeRemainingMessage";
		public const string IsUploadingToAzureEnabledPropertyName = "IsUploadingToAzureEnabled";

		private ExportVideoMode _mode;
		private int _frameCurrent;
		private int _framesTotal;
		private string _ExistingExportMessage;
		private string _exportingMessage = "";
		private string _confirmationMessage = "Your timelapse have been converted into animated gif file (1.5Mb).";
		private string _timeRemainingMessage = "";
		private bool _isUploadingToAzureEnabled;

		/// <summary>
		/// Export state shared by Start, the background workers and FinishJob; each Start replaces
		/// all of it.
		/// </summary>
		DateTime startTime;
		IsolatedStorageFile store;
		IsolatedStorageFileStream gifStream;
		AnimatedGifEncoder gifEncoder;
		WriteableBitmap currentImage;
		WriteableBitmap resizedImage;
		private string filename;

		void Start()
		{
			FrameCurrent = 0;
			FramesTotal = Project.PhotosCount;
			Mode = ExportVideoMode.Exporting;
			startTime = DateTime.Now;

			// The GIF goes into the project's folder, and FileMode.Create overwrites any earlier
			// export.
			filename = Project.ProjectID + "\\export.gif";
			// ExportedGif is cleared and saved before writing starts, so a failed export leaves
			// the project with no exported file recorded.
			Project.ExportedGif = string.Empty;
			Locator.Service.SubmitChanges();

			store = IsolatedStorageFile.GetUserStoreForApplication();
			gifStream = store.OpenFile(filename, FileMode.Create, FileAccess.Write);
			gifEncoder = new AnimatedGifEncoder();
			gifEncoder.Start(gifStream);
			// 67 ms per frame is about 15 frames per second, and a repeat count of 0 is the GIF
			// setting for endless looping.
			gifEncoder.SetDelay(67);
			gifEncoder.SetRepeat(0);

			// Both bitmaps are reused for every frame: currentImage receives each decoded
			// thumbnail, and resizedImage, at the chosen export size, receives the frame that goes
			// to the encoder.
			currentImage = new WriteableBitmap(640, 480);
			resizedImage = new WriteableBitmap(SelectedSize.Width, SelectedSize.Height);

			// ProcessNextItem continues the work asynchronously, so Start returns while the first
			// frame is still being converted.
			currentPhotoIndex = 0;
			ProcessNextItem();
		}

		private int currentPhotoIndex;

		void UpdateProgressInUI()
		{
			// Runs after the index has moved past the photo just added.
			FrameCurrent = currentPhotoIndex;
			
			ExportingMessage = String.Format("Exporting frame {0} of {1}", FrameCurrent, FramesTotal);

			// Average seconds per frame so far times frames left. For example, 20 s after 5 of 110
			// frames gives 4 × 105 = 420 s, shown as 00:07:00. FrameCurrent is at least 1 here
			// because the index was just advanced.
			double calc = ((DateTime.Now - startTime).TotalSeconds / FrameCurrent) * (FramesTotal - FrameCurrent);

			TimeSpan time = new TimeSpan(0, 0, (int)calc);
			TimeRemainingMessage = String.Format("Time remaining: {0}", time.ToString());
		}

		void ProcessNextItem()
		{
			// The chain ends when the index reaches the photo count. For a project with no photos
			// that happens at once, and the GIF then holds only the credits frame.
			if (currentPhotoIndex == Project.Photos.Count)
			{
				FinishJob();
				return;
			}

			var photo = Project.Photos[currentPhotoIndex];
			// A photo whose thumbnail file is missing is skipped by a direct recursive call,
			// adding no frame and no progress update.
			if (!store.FileExists(photo.Thumbnail))
			{
				currentPhotoIndex++;
				ProcessNextItem();
				return;
			}

			var bw = new BackgroundWorker();
			bw.DoWork += (sender, args) =>
			             	{
			             		// The thumbnail is re-encoded as a JPEG at the export size and
			             		// quality 95, then decoded into resizedImage; this round trip is
			             		// what scales the frame before it reaches the encoder.
			             		var msJpeg = new MemoryStream();
			             		using (var stream = store.OpenFile(photo.Thumbnail, FileMode.Open, FileAccess.Read))
			             		{
			             			currentImage.LoadJpeg(stream);
			             			currentImage.SaveJpeg(msJpeg, SelectedSize.Width, SelectedSize.Height, 0, 95);
			             		}

			             		// The first photo added is also saved as export.jpg, at quality 80
			             		// instead of 95.
			             		if (FrameCurrent == 0)
			             		{
			             			// Write export.jpg
			             			using (var stream = store.OpenFile(Project.ProjectID + "\\export.jpg", FileMode.Create, FileAccess.Write))
			             			{
			             				currentImage.SaveJpeg(stream, SelectedSize.Width, SelectedSize.Height, 0, 80);
			             			}
			             		}

			             		// Rewinding lets LoadJpeg read the re-encoded frame from its first
			             		// byte.
			             		msJpeg.Seek(0, SeekOrigin.Begin);

			             		resizedImage.LoadJpeg(msJpeg);
			             		gifEncoder.AddFrame(resizedImage);
			             	};
			bw.RunWorkerCompleted += (sender, args) =>
				{
					// The next photo starts only from the completion handler, so frames reach the
					// encoder in order and one at a time. An error stops the chain and closes
					// gifStream.
					if (args.Error == null)
					{
						currentPhotoIndex++;
						UpdateProgressInUI();
						ProcessNextItem();
					}
					else
					{
						gifStream.Dispose();
						// The full exception text is kept for SendErrorReport.
						ErrorMessage = args.Error.ToString();
						Mode = ExportVideoMode.ErrorExporting;
					}
				};
			bw.RunWorkerAsync();
		}

		void FinishJob()
		{
			// The credits frame is added before Finish, so it becomes the last frame in the file.
			RenderCreditsScreen();

			gifEncoder.Finish();

			Project.ExportedGif = filename;
			// Length is read before the stream is disposed and converted from bytes to megabytes;
			// for example, 3,145,728 bytes gives 3.0.
			Project.ExportedGifSize = gifStream.Length / 1024f / 1024f;
			Project.ExportedGifCreated = DateTime.Now;
			Locator.Service.SubmitChanges();

			gifStream.Flush();
			gifStream.Dispose();

			ConfirmationMessage = string.Format("Your timelapse has been converted into animated gif file ({0:##.##}Mb).", Project.ExportedGifSize);
			// The Azure upload is offered only for files under 20 megabytes.
			IsUploadingToAzureEnabled = Project.ExportedGifSize < 20;

			Mode = ExportVideoMode.Confirmation;
		}

		/// <summary>
		/// Renders the final 'created using' credits image as the last frame
		/// </summary>
		private void RenderCreditsScreen()
		{
			// This runs from the last worker's completion handler, after every worker has
			// finished, so reusing resizedImage here cannot overlap with frame conversion.
			gifEncoder.SetDelay(5000);

			var msJpeg = new MemoryStream();

			string url = "Images/createdusing.png";
			var streamInfo = Application.GetResourceStream(new Uri(url, UriKind.Relative));
			var imaging = new BitmapImage();
			imaging.SetSource(streamInfo.Stream);
			var img = new WriteableBitmap(imaging);

			// Uses the same JPEG round trip as the photo frames to scale the bundled image to the
			// export size at quality 80.
			img.SaveJpeg(msJpeg, SelectedSize.Width, SelectedSize.Height, 0, 80);

			msJpeg.Seek(0, SeekOrigin.Begin);

			resizedImage.LoadJpeg(msJpeg);
			gifEncoder.AddFrame(resizedImage);
		}
	}

	/// <summary>
	/// One export resolution option; ToString formats it as width x height, for example 240x180.
	/// </summary>
	public class ExportVideoSize
	{
		public int Width { get; set; }
		public int Height { get; set; }

		public ExportVideoSize(int width, int height)
		{
			this.Width = width;
			this.Height = height;
		}

		public override string ToString()
		{
			return String.Format("{0}x{1}", Width, Height);
		}

		/// <summary>
		/// All four sizes keep a 4:3 ratio, and the view model's constructor selects index 1.
		/// </summary>
		public static List<ExportVideoSize> GetSizes()
		{
			var result = new List<ExportVideoSize>();
			result.Add(new ExportVideoSize(180, 135));
			result.Add(new ExportVideoSize(240, 180));
			result.Add(new ExportVideoSize(320, 240));
			result.Add(new ExportVideoSize(480, 360));
			return result;
		}
	}
}
