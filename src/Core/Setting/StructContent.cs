/*
 * Wraps one struct value so each assignment to Value raises PropertyChanged for bindings.
 */
using System.Runtime.CompilerServices;

namespace Core.Setting
{
    public class StructContent<T> : AViewModelBase where T : struct
    {
        private T _value;
        public T Value { get{ return _value; } set { _value = value; OnPropertyChanged(nameof(Value)); } }
    }
}
