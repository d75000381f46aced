/*
 * Pairs a value with the text a combo box shows for it and raises change notifications when either
 * is set. The text comes from the enum description, the value's ToString, or the caller.
 */
using ExtLib.Enum;
using System;

namespace Core.Setting
{
    public class ComboBoxModelExt<T> : AViewModelBase
    {
        public string Display { get { return _display; } protected set { _display = value; OnPropertyChanged(nameof(Display)); } }
        private string _display = "";
        public T Value { get { return _value; } protected set { _value = value; OnPropertyChanged(nameof(Value)); } }
        private T _value;
        public ComboBoxModelExt(T value)
        {
            Value = value;
            if (typeof(T).IsEnum)
            {
                Display = EnumExtension.GetEnumDescription(Value as Enum);
            }
            else
            {
                // For a reference-type T, value must not be null, since ToString is called on it.
                Display = value.ToString();
            }
            
        }
        public ComboBoxModelExt(string text, T value)
        {
            Value = value;
            Display = text;
        }
    }
      



}
