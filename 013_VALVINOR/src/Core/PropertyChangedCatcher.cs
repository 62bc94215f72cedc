using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace VALVINOR.Core
{
    /// <summary>
    /// Вспомогательный класс для генерации свойств с вызовом PropertyChanged
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class PropertyChangedCatcher : INotifyPropertyChanged
    {
        /// <summary>
        /// Событие произошедшее, когда было вызвано свойство измененное
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывает PropertyChanged события
        /// </summary>
        /// <param name="propertyName">Component with name</param>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Устанавливает свойство и вызывает
        /// </summary>
        /// <typeparam name="T">Type T</typeparam>
        /// <param name="field">Поле, которое проверяется на изменение</param>
        /// <param name="value">Текущее значение поля</param>
        /// <param name="propertyName">Component with name</param>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false without raising PropertyChanged, so callers can use the
            // result to skip dependent work.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            // The field is written before the event is raised, so handlers that read the property
            // see the new value.
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Empty and obsolete, so calling it has no effect.
        /// </summary>
        [Obsolete("Больше не служит меткой для сторонних инструментов.")]
        protected static void Raise()
        {
        }
    }
}
