/*
 * Bindable receipt file. Setting Content raises a change notification and rebuilds Source, which
 * then raises its own notification.
 */
using System.ComponentModel;
using System.IO;
using Xamarin.Forms;

namespace QuataTix.Models
{
    public class ReceiptFileModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        private byte[] _content;
        public byte[] Content
        {
            get { return _content; }
            set
            {
                // Arrays compare by reference, so assigning the same array instance again does
                // nothing.
                if (_content != value)
                {
                    _content = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Content)));
                    // The factory creates a fresh MemoryStream over the array each time it is
                    // called; null content clears Source.
                    Source = value == null ? null : ImageSource.FromStream(() => { return new MemoryStream(value); });
                }
            }
        }

        private ImageSource _source;
        public ImageSource Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Source)));
                }
            }
        }
    }
}
