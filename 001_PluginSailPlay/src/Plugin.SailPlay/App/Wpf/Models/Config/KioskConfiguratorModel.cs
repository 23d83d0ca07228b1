/*
 * Drives the kiosk setup view. On construction it renders a fixed link as a QR image, then asks
 * the kiosk service for a code for the configured store department. The image, the code and a
 * success flag are exposed for binding. CreateCode can be run again as a retry, and CanRetry
 * always allows it. OpenSailPlayConfiguration replaces the current view with the SailPlay
 * configurator, built with the same view manager.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;
using Awesome.Iiko.ViewSession;
using Clients.Kiosk.Models;
using Clients.SailPlay.Models;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Views.Config;
using QRCoder;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Models.Config {
    internal class KioskConfiguratorModel : BaseModel {
        #region Constants

        /// <summary>
        /// Text encoded into the QR image by ShowQR; it is not sent to the kiosk service.
        /// </summary>
        private const string Informantion = "https://docs.example/kiosk-information";

        #endregion

        #region Fields

        private readonly IViewManager _viewManager;
        private readonly SailPlayConfig _config;
        private BitmapImage _qrCode;
        private string _kioskCode;
        private bool _isSuccess;

        #endregion

        #region Properties

        public BitmapImage QRCode {
            get => _qrCode;
            set {
                if (_qrCode != value) {
                    _qrCode = value;
                    OnPropertyChanged(nameof(QRCode));
                }
            }
        }

        public string KioskCode {
            get => _kioskCode;
            set {
                if (_kioskCode != value) {
                    // The stored value is the spaced form, so the getter returns it: "AB12"
                    // becomes "A  B  1  2", with two spaces between characters. The value must not
                    // be null, because ToCharArray is called on it.
                    _kioskCode = string.Join("  ", value.ToCharArray());
                    OnPropertyChanged(nameof(KioskCode));
                }
            }
        }

        public bool IsSuccess {
            get => _isSuccess;
            set {
                if (_isSuccess != value) {
                    _isSuccess = value;
                    OnPropertyChanged(nameof(IsSuccess));
                }
            }
        }

        #endregion

        #region .ctor

        public KioskConfiguratorModel() { }

        public KioskConfiguratorModel(IViewManager viewManager, SailPlayConfig config) {
            _viewManager = viewManager;
            _config = config;

            // The QR image does not depend on the service, so it is set even when the code request
            // that follows fails.
            ShowQR();
            CreateCode();
        }

        #endregion

        #region Methods

        public void CreateCode() {
            RunLoadingOperation(() => {
                var response = PluginContext.KioskClient.CreateCode(_config.StoreDepartmentId, _config.StoreDepartmentKey);

                // Success requires both a 201 Created and a non-empty code. Any other status, a
                // null Data or an empty code falls through to IsSuccess = false, and only the
                // empty-code case is logged.
                if (response.StatusCode == HttpStatusCode.Created) {
                    if (!string.IsNullOrEmpty(response.Data?.Code)) {
                        IsSuccess = true;
                        KioskCode = response.Data.Code;
                        // The return skips the failure assignment below.
                        return;
                    } else {
                        Log.Error("Create kiosk code request was successful, but code string was empty");
                    }
                }

                IsSuccess = false;
            });
        }

        public bool CanRetry() {
            return true;
        }

        public void OpenSailPlayConfiguration() {
            PluginContext.ViewSession.ShowView(() => SailPlayConfiguratorView.Generator(_viewManager));
        }

        private void ShowQR() {
            using var data = new QRCodeGenerator().CreateQrCode(Informantion, QRCodeGenerator.ECCLevel.Q);
            using var code = new QRCoder.QRCode(data);
            // 20 is the pixel size of each QR module; level Q is the QR standard's second-highest
            // error correction level.
            using var renderer = code.GetGraphic(20);
            using (MemoryStream stream = new MemoryStream()) {
                renderer.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                var qr = new BitmapImage();
                qr.BeginInit();
                qr.StreamSource = stream;
                // OnLoad makes EndInit read the whole stream into the bitmap, so the image stays
                // usable after the using block disposes the stream.
                qr.CacheOption = BitmapCacheOption.OnLoad;
                qr.EndInit();

                QRCode = qr;
            }
        }

        #endregion
    }
}
