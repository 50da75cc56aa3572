/*
 * Shows one file as a preview image, name and formatted size, all set once in the constructor;
 * clicking the name hands its download URL plus two query flags to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DorvelixPublicCommon;

namespace SynoVel.Controls {
    public partial class FileviewImage : UserControl {
        public DorvelixPublicCommon.Api.Dto.Entities.File file;

        public FileviewImage(DorvelixPublicCommon.Api.Dto.Entities.File _file) {
            InitializeComponent();
            file = _file;

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // With UriKind.Absolute, a relative or malformed mediumpreview makes the Uri
            // constructor throw, so the control is never built.
            bitmap.UriSource = new Uri(file.mediumpreview, UriKind.Absolute);
            bitmap.EndInit();
            imgPreview.Source = bitmap;
            lblFilename.Text = file.filename;
            lblFilesize.Content = PublicCommonUtil.BytesToString(file.filesize);
        }

        private void LblFilename_OnMouseUp(object sender, MouseButtonEventArgs e) {
            Process.Start(file.downloadurl + "&skipreg=true&skipcheck=true");
        }
    }
}
