/*
 * Models a phone contact as a row that can be selected, with colours that follow the selection for
 * data binding. Setting Selected raises PropertyChanged for Selected and for the three colour
 * properties, because those are computed from it, so bound views repaint.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using ZenmeLia.Helpers;

namespace ZenmeLia.Model
{
    public class PhoneContact : INotifyPropertyChanged
    {
        private bool selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }

        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                // The colours are computed, not stored, so they are announced here; these events
                // fire even when the new value equals the old one.
                foreach (var name in new[] { nameof(Selected), nameof(BackgroundColor), nameof(TextColor), nameof(DescColor) })
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        // A selected row takes the app's bar colour.
        public Color BackgroundColor => Selected ? Color.FromHex("#ee1c3b") : Color.White;
        public Color TextColor => Selected ? Color.White : Color.Black;
        public Color DescColor => Selected ? Color.White : Color.Gray;

        /// <summary>
        /// True when the list holds a contact of that name with the same digits.
        /// </summary>
        public static bool IsExist(List<PhoneContact> list, string name, string number)
        {
            // Names must match exactly, case included; numbers match when Utils.ExtractNumber
            // gives equal results for both.
            return list.Any(c => c.Name == name && Utils.ExtractNumber(c.PhoneNumber) == Utils.ExtractNumber(number));
        }
    }
}
