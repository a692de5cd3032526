// Stand-in: plain stand-in of the Xamarin component ZXing.Net.Mobile (ZXing.Mobile): the camera is the device, which shows it a code.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Views;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }

    public class MobileBarcodeScanner
    {
        TaskCompletionSource<Result> scan;

        // the scanner showing its camera, if any
        public static MobileBarcodeScanner Active { get; internal set; }

        public bool UseCustomOverlay { get; set; }
        public View CustomOverlay { get; set; }

        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            scan = new TaskCompletionSource<Result>();
            Active = this;
            return scan.Task;
        }

        // the device shows the camera a code
        public void Show(string code)
        {
            scan?.TrySetResult(new Result(code, null, null, BarcodeFormat.CODE_128));
        }

        public void Cancel()
        {
            if (Active == this)
            {
                Active = null;
            }
            scan?.TrySetResult(null);
        }

        public void ToggleTorch()
        {
        }
    }
}
