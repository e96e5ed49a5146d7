/*
 * Holds one memory word with its address and raises PropertyChanged when Value is set, so bound
 * views refresh when the word is rewritten.
 */
namespace ManoMachine.Emulator
{
    using System.ComponentModel;

    public class MemoryItem : INotifyPropertyChanged
    {
        private short value;

        public short Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // Fires on every set, even when the new value equals the old one, while changes to
                // Address raise nothing.
                this.value = value;
                this.OnPropertyChanged("Value");
            }
        }

        public ushort Address { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
