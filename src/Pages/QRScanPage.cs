/*
 * Shows a full-page camera view that scans two-dimensional barcodes and hands the first decoded
 * value back to the caller through the TaskCompletionSource given to the constructor. On a
 * detection it stops scanning, plays a beep, completes the task and pops the modal. The Cancel
 * button completes the task with the text "Cancelled" instead. The page closes itself with
 * Shell.PopModalAsync, so it is meant to be pushed modally while the caller awaits the task.
 */
using System.Runtime.CompilerServices;
using Plugin.Maui.Audio;
using System;
using System.Linq;

using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;


using Microsoft.Maui.Platform;

namespace EvriRex.Pages;

public class QRScanPage : ContentPage
{
    private ZXing.Net.Maui.Controls.CameraBarcodeReaderView barcodeReader;
    /// <summary>
    /// The caller owns this source. Both exits use TrySetResult, so whichever runs first sets the
    /// result and any later attempt is ignored.
    /// </summary>
    readonly TaskCompletionSource<string> taskCompletionSource;

    public QRScanPage(TaskCompletionSource<string> taskCompletionSource) {
        
        this.taskCompletionSource = taskCompletionSource;

        barcodeReader = new CameraBarcodeReaderView()
        {
            Options = new BarcodeReaderOptions
            {
                Formats = ZXing.Net.Maui.BarcodeFormats.TwoDimensional,
            },
            IsDetecting = true,
            IsTorchOn = false
        };
        barcodeReader.BarcodesDetected += (s, e) => {
            // Detection is switched off before the main-thread work is queued, so later frames
            // don't raise more events while the page is closing.
            barcodeReader.IsDetecting = false;
            var barcode = e.Results.FirstOrDefault();
            if (barcode is not null)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var audioManager = AudioManager.Current;
                    var stream = await FileSystem.Current.OpenAppPackageFileAsync("beep.mp3");
                    var player = audioManager.CreatePlayer(stream);
                    player.Volume = 1.0;
                    // The player and stream are disposed only when playback ends, because the page
                    // is popped right after Play.
                    player.PlaybackEnded += (_, _) => { player.Dispose(); stream.Dispose(); };
                    player.Play();

                    taskCompletionSource.TrySetResult(barcode.Value);

                    await Shell.Current.Navigation.PopModalAsync();
                });
            }
        };

        var cancelBtn= new Button  {
            Text =LocalizationResourceManager.Instance["Cancel"].ToString(),
            BackgroundColor = Colors.Red,
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(10)
        };
        cancelBtn.Clicked += async (s, e) => {
            // Cancellation is reported as this literal string, so the awaiting caller tells it
            // apart from a scan by comparing the text.
            taskCompletionSource.TrySetResult( "Cancelled");
            await Shell.Current.Navigation.PopModalAsync(); 
        };


        // add cancel button to the grid
        // design a grid with 2 rows and 1 column
        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star }
            },
            Children =
            {
            cancelBtn,
            barcodeReader
            }
        };
        // place the barcodeReader in the second row
        Grid.SetRow(barcodeReader, 1);

        Content = grid;
    }
    /// <summary>
    /// Returning true consumes the back press, leaving a scan or Cancel as the exits that complete
    /// the task.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Disable back navigation
        return true;
    }
}
