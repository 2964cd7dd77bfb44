/*
 * Maps each command name in SyntaxManager.CommandRegex to a delegate bound to the static Methods
 * method of the same name. SyntaxManager.Load must therefore run first. The delegate type is
 * chosen from the method's parameter count and whether it takes a short. The simulator then calls
 * the delegate with DynamicInvoke and the arguments it parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using HmmmIDE.Syntax;

namespace HmmmIDE.Debug
{
    public class MethodManager
    {
        #region Delegates

        public delegate void NoRegister();

        public delegate void ThreeRegister(Register rX, Register rY, Register rZ);

        public delegate void OneNumber(short n);

        public delegate void OneRegisterOneNumber(Register rX, short n);

        public delegate void OneRegister(Register rX);

        public delegate void TwoRegister(Register rX, Register rY);

        #endregion

        public Dictionary<string, Delegate> MethodDelegates { get; set; }

        public MethodManager()
        {
            MethodDelegates = new Dictionary<string, Delegate>();
            foreach (KeyValuePair<string, string> pair in SyntaxManager.CommandRegex)
            {
                // The command name from the XML must equal a public method name on Methods, or mi
                // is null and the next line throws.
                MethodInfo mi = typeof (Methods).GetMethod(pair.Key);
                int parameterCount = mi.GetParameters().Length;
                Delegate del = null;

                if (parameterCount == 3)
                {
                    del = Delegate.CreateDelegate(typeof (ThreeRegister), mi);
                }
                else if (parameterCount == 2)
                {
                    var parameters = mi.GetParameters();
                    // With two parameters, any short means register plus number (setn(Register,
                    // short) becomes OneRegisterOneNumber); otherwise both are registers (copy).
                    if (parameters.Any(element => element.ParameterType == typeof (short)))
                    {
                        del = Delegate.CreateDelegate(typeof (OneRegisterOneNumber), mi);
                    }
                    else
                    {
                        del = Delegate.CreateDelegate(typeof (TwoRegister), mi);
                    }
                }
                else if (parameterCount == 1)
                {
                    if (mi.GetParameters().Any(element => element.ParameterType == typeof (short)))
                    {
                        del = Delegate.CreateDelegate(typeof (OneNumber), mi);
                    }
                    else
                    {
                        del = Delegate.CreateDelegate(typeof (OneRegister), mi);
                    }
                }
                else
                {
                    // Only methods with no parameters, such as halt and nop, reach this branch.
                    del = Delegate.CreateDelegate(typeof (NoRegister), mi);
                }
                MethodDelegates.Add(pair.Key, del);
            }
        }

        public Delegate GetMethod(string commandCode)
        {
            // An unknown command throws KeyNotFoundException; the simulator catches it and prints
            // its message.
            return MethodDelegates[commandCode];
        }
    }
}
