// Stand-in for ZXing.Net.Maui.Controls (not served here): only the members this app calls.
namespace ZXing.Net.Maui;

/// <summary>The kinds of barcode a reader looks for.</summary>
[Flags]
public enum BarcodeFormats
{
    None = 0,
    QrCode = 1,
    TwoDimensional = QrCode,
}

/// <summary>The kind of barcode a generator draws.</summary>
public enum BarcodeFormat
{
    QrCode,
}

public class BarcodeReaderOptions
{
    public BarcodeFormats Formats { get; set; }
}

/// <summary>One barcode read: its text.</summary>
public class BarcodeResult
{
    public BarcodeResult(string value) => Value = value;

    public string Value { get; }
}

public class BarcodeDetectionEventArgs : EventArgs
{
    public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;

    public BarcodeResult[] Results { get; }
}
