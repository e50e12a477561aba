using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FennoTor.Halcon.Stats
{
    /// <summary>
    /// 统计中一格的数据（横列）
    /// </summary>
    public class CellStatUnit: INotifyPropertyChanged
    {
        private long _count;
        private double _proportion;
        private string _name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Each setter returns early on an unchanged value, so PropertyChanged fires only
                // on a real change.
                if (value == _name) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        /// <summary>
        ///  个数
        /// </summary>
        public long Count
        {
            get { return _count; }
            set
            {
                if (value == _count) return;
                _count = value;
                OnPropertyChanged(nameof(Count));
            }
        }
        /// <summary>
        /// 比例
        /// </summary>
        public double Proportion
        {
            get
            {
                return _proportion;
            }
            set
            {
                // Exact double comparison: assigning NaN raises the event every time, since NaN
                // never equals itself.
                if (value == _proportion) return;
                _proportion = value;
                OnPropertyChanged(nameof(Proportion));
            }
        }
        
        /// <summary>
        /// Event raised when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method called to raise <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // ?. reads the event once, so a handler removed between check and call cannot cause a
            // NullReferenceException. The setters pass the name explicitly, so CallerMemberName is
            // not relied on.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
