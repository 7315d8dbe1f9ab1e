using System;

namespace OBTAVEL
{
    /// <summary>
    /// Marks a parameterless static method that AwakeStatic calls once at start.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class AwakeStaticAttribute : Attribute
    {
        /// <summary>
        /// True: AwakeStatic records the type as done after the call. False: the method calls
        /// AwakeStatic.Done itself.
        /// </summary>
        public readonly bool auto_done;

        public AwakeStaticAttribute(bool auto_done)
        {
            this.auto_done = auto_done;
        }
    }
}
