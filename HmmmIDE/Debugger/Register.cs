/*
 * Holds one numbered register's short value; Name renders register 7 as "r7".
 */
using System;

namespace HmmmIDE.Debugger {
    public class Register: IComparable<string>{
        public short Value { get; set; }
        public string Name {
            get {
                return string.Format("r{0}", RegisterNumber);
            }
        }
        public int RegisterNumber {
            get;
            private set;
        }

        public Register(int i) {
            RegisterNumber = i;
        }

        /// <summary>
        /// Returns -1 unless the string starts with 'r', 1 if the rest is not an integer, and
        /// otherwise the difference in numbers. Register 5 against "r3" gives 2. An empty string
        /// throws at value[0].
        /// </summary>
        public int CompareTo(string value) {
            if (value[0] != 'r') {
                return -1;
            }
            int result = -1;
            if(!int.TryParse(value.Substring(1),out result)){
                return 1;
            }
            else{
                return RegisterNumber - result;
            }
        }
    }
}
