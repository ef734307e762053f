/*
 * Holds the data shown for one server entry (a name, two info strings, an optional PIN and a
 * countdown) and raises PropertyChanged when a setter changes a value, so a bound view can
 * refresh. Lock state follows the PIN: a non-empty PIN locks the entry, both in the constructor
 * and in the PinCode setter. The countdown starts at 20; DecreaseTtl and RenewTtl change it
 * without raising the event.
 */
using System;
using System.ComponentModel;

namespace AirScreenPCClient
{
    public class ServerItemInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter calls this with no argument, so listeners get an empty property name rather
        /// than the name of the property that changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this,
                new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Starting and renewed countdown value; for example, 20 calls to DecreaseTtl after a
        /// renewal bring Ttl to 0.
        /// </summary>
        const int TTLVALUE = 20;
        private string NameValue;
        private string Info1Value;
        private string Info2Value;
        private int TtlValue = TTLVALUE;
        private bool isLocked = false;
        private string pinCode;

        public ServerItemInfo(string name, string info1, string info2, string pincode)
        {
            this.NameValue = name;
            this.Info1Value = info1;
            this.Info2Value = info2;
            this.TtlValue = TTLVALUE;
            this.pinCode = pincode;
            // Only an exact empty string counts as "no PIN"; any other value marks the entry
            // locked.
            if(pincode == String.Empty)
            {
                this.isLocked = false;
            }
            else
            {
                this.isLocked = true;
            }
        }

        public string Name
        {
            get
            {
                return this.NameValue;
            }
            set
            {
                if (value != this.NameValue)
                {
                    this.NameValue = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string Info1
        {
            get
            {
                return this.Info1Value;
            }
            set
            {
                if (value != this.Info1Value)
                {
                    this.Info1Value = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string Info2
        {
            get
            {
                return this.Info2Value;
            }
            set
            {
                if (value != this.Info2Value)
                {
                    this.Info2Value = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }
            set
            {
                if (value != this.isLocked)
                {
                    this.isLocked = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string PinCode
        {
            get
            {
                return this.pinCode;
            }
            set
            {
                // No event is raised for the PIN itself; listeners hear of it only through
                // IsLocked, and only when the lock state flips.
                if(value != this.pinCode)
                {
                    this.pinCode = value;
                    if( pinCode != "" )
                    {
                        this.IsLocked = true;
                    }
                    else
                    {
                        this.IsLocked = false;
                    }
                }
            }
        }

        public int Ttl
        {
            get
            {
                return this.TtlValue;
            }
            set
            {
                if(value != this.TtlValue)
                {
                    this.TtlValue = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public void RenewTtl()
        {
            // Writes the field directly, bypassing the Ttl setter, so no change notification is
            // raised.
            this.TtlValue = TTLVALUE;
        }

        public void DecreaseTtl()
        {
            // Has no lower bound, so repeated calls keep counting below zero; like RenewTtl, it
            // raises no event.
            this.TtlValue--;
        }
    }
}
