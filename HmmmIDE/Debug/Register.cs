/*
 * A numbered 16-bit register named "r" plus its number, which can be compared with a name string.
 */
using System;

namespace HmmmIDE.Debug
{
    public class Register : IComparable<string>
    {
        public short Value { get; set; }

        public string Name
        {
            get { return String.Format("r{0}", RegisterNumber); }
        }

        public int RegisterNumber { get; private set; }

        public Register(int i)
        {
            RegisterNumber = i;
        }

        public int CompareTo(string value)
        {
            // Returns -1 when there is no leading 'r' and 1 when the rest is not a number.
            // Otherwise it returns the difference: r3 against "r5" gives -2.
            if (value[0] != 'r')
            {
                return -1;
            }
            int result = -1;
            if (!Int32.TryParse(value.Substring(1), out result))
            {
                return 1;
            }
            return RegisterNumber - result;
        }
    }
}
