/*
 * Maps each command name in SyntaxManager.CommandRegex to a delegate over the static method of the
 * same name in Methods, so the simulator can invoke an instruction by its parsed name. The
 * delegate type is chosen from the method's parameter count and whether any parameter is a short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HmmmIDE;

namespace HmmmIDE.Debugger
{
    public class MethodManager
    {
        public delegate void NoRegister();
        public delegate void OneRegister(Register rX);
        public delegate void OneNumber(short n);
        public delegate void OneRegisterOneNumber(Register rX, short n);
        public delegate void TwoRegister(Register rX,Register rY);
        public delegate void ThreeRegister(Register rX, Register rY, Register rZ);
        public Dictionary<string, Delegate> MethodDelegates { get; set; }

        public MethodManager()
        {
            MethodDelegates = new Dictionary<string, Delegate>();
            foreach (var pair in Syntax.SyntaxManager.CommandRegex)
            {
                // The lookup is case-sensitive. A key with no public method of that exact name
                // yields null here, and the next line throws.
                MethodInfo method = typeof(Methods).GetMethod(pair.Key);
                int paraCount = method.GetParameters().Length;
                Delegate methodDelegate = null;
                if (paraCount == 3)
                {
                    methodDelegate = Delegate.CreateDelegate(typeof(ThreeRegister), method);
                }
                else if (paraCount == 2)
                {
                    ParameterInfo[] paras = method.GetParameters();
                    // With two parameters, a short among them selects register-plus-number.
                    // jeqzn(Register, short) becomes OneRegisterOneNumber, while copy(Register,
                    // Register) becomes TwoRegister.
                    if (paras.Any(element=>element.ParameterType==typeof(short))){
                        methodDelegate = Delegate.CreateDelegate(typeof(OneRegisterOneNumber), method); 
                    }
                    else
                    {
                        methodDelegate = Delegate.CreateDelegate(typeof(TwoRegister), method);
                    }
                }
                else if (paraCount == 1)
                {
                    if (method.GetParameters().Any(element => element.ParameterType == typeof(short)))
                    {
                        methodDelegate = Delegate.CreateDelegate(typeof(OneNumber), method);
                    }
                    else
                    {
                        methodDelegate = Delegate.CreateDelegate(typeof(OneRegister), method);
                    }
                }
                else
                {
                    // Any other count, such as zero for halt and nop, binds to NoRegister.
                    methodDelegate = Delegate.CreateDelegate(typeof(NoRegister), method);
                }
                // Add throws if a command key repeats.
                MethodDelegates.Add(pair.Key, methodDelegate);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name not in the table; the Simulator passes only keys
        /// taken from CommandRegex.
        /// </summary>
        public Delegate GetMethod(string lineCode)
        {
            return MethodDelegates[lineCode];
        }

    }
}
