/*
 * Re-raises each of its own PropertyChanged events as PropertyChangedByKey, with the property name
 * and its current value.
 */
using System;

namespace quant.ViewModels.common
{
    class ListenPropertyViewModel : ViewModelBase
    {
        public ListenPropertyViewModel()
        {
            this.PropertyChanged += (sender, e) =>
            {
                if (this.PropertyChangedByKey != null)
                {
                    // Reads the value by reflection on the runtime type, so every raised name must
                    // be a public property of the subclass.
                    this.PropertyChangedByKey(e.PropertyName, this.GetType().GetProperty(e.PropertyName).GetValue(this));
                }
            };
        }

        public delegate void PropertyChangeHandle(string key, Object value);
        public event PropertyChangeHandle PropertyChangedByKey;
    }
}
