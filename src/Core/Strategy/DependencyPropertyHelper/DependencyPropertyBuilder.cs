/*
 * Registers WPF dependency properties whose metadata always sets DefaultUpdateSourceTrigger to
 * PropertyChanged, so bindings write back to the source on every change rather than waiting for
 * the target's default trigger. One overload fixes the options to two-way binding by default, and
 * the other takes the options from the caller.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Core.Strategy.DependencyPropertyHelper
{
    public static class DependencyPropertyBuilder
    {
        /// <summary>
        /// DependencyProperty.Register throws if propertyName is already registered for OwnerType,
        /// so each name and owner pair can be built only once.
        /// </summary>
        public static DependencyProperty Build(string propertyName, Type propertyType, Type OwnerType, object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {

            return DependencyProperty.Register(
                       propertyName,
                       propertyType,
                       OwnerType,
                       new FrameworkPropertyMetadata(
                           defaultValue,
                           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                           propertyChangedCallback) { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
                       );
        }

        /// <summary>
        /// Only the flags passed in option apply, so a binding is two-way by default only if the
        /// caller includes BindsTwoWayByDefault.
        /// </summary>
        public static DependencyProperty Build(string propertyName, Type propertyType, Type OwnerType, object defaultValue, FrameworkPropertyMetadataOptions option, PropertyChangedCallback propertyChangedCallback)
        {

            return DependencyProperty.Register(
                       propertyName,
                       propertyType,
                       OwnerType,
                       new FrameworkPropertyMetadata(
                           defaultValue,
                           option,
                           propertyChangedCallback) { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
                       );
        }
    }
}
