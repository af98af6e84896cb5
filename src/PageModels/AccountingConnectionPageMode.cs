/*
 * Holds the data shown for a register's accounting connection and shares a screenshot of the page.
 * The service constructor copies the VAT number, Yeka name and user from app state, then fetches
 * the connection value. A leading "test" in that value sets IsTest and is stripped before the rest
 * becomes the QR text.
 */
using System;
using EvriRex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace EvriRex.PageModels;

public partial class AccountingConnectionPageMode : ObservableObject
{
    [ObservableProperty]
    private string? _userName;

    [ObservableProperty]
    string _VatNumber = string.Empty;

    [ObservableProperty]
    private string? _Yeka;

    [ObservableProperty]
    string _qrCodeText = string.Empty;

    [ObservableProperty]
    private bool _isTest;

    public AccountingConnectionPageMode()
    {
    }

    public AccountingConnectionPageMode(IRegisterInterface registerInterface)
    {
        VatNumber = App.LocalSetting.ClientAmf;
        Yeka = App.LocalSetting.YekaUserName;
        UserName = App.UserName;
        this.RegisterInterface = registerInterface;
        // The continuation runs on the synchronization context captured here, so the properties
        // change on the UI thread. If the fetch failed, IsTest and QrCodeText keep their defaults.
        registerInterface.GetAccountingConnectionValue(VatNumber, App.RegisterGuid).ContinueWith(t =>
        {
            if (t.Exception is null)
            {
                var result = t.Result;

                if (result.StartsWith("test"))
                {
                    IsTest = true;
                    // Five characters are dropped, "test" plus one separator, so "test:ABC" yields
                    // "ABC".
                    QrCodeText = result.Substring(5, result.Length - 5);
                }
                else
                {
                    IsTest = false;
                    QrCodeText = result;
                }
            }

        }, scheduler: TaskScheduler.FromCurrentSynchronizationContext());
    }

    public IRegisterInterface RegisterInterface { get; }    

    public async Task CaptureAndSharePageAsync(Page page)
    {
        var screenshotResult = await page.CaptureAsync();
        if (screenshotResult is not null)
        {
            // Save the screenshot to a temporary file
            var filePath = Path.Combine(FileSystem.CacheDirectory, "PageScreenshot.png");
            // The using block closes the file before sharing, so the whole image is handed over.
            // The fixed name means each capture overwrites the previous one.
            using (var stream = File.Create(filePath))
            {
                await screenshotResult.CopyToAsync(stream);
            }

            // Share the screenshot file
            await Share.Default.RequestAsync(new ShareFileRequest
            {               
                File = new ShareFile(filePath),
            });          
        }
    }
}
