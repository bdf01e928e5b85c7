/*
 * Gives a view model a settable Close callback that takes a value of type T.
 */
using System;

namespace Jalvorix.IxroNor.Agent.ViewModel;

public interface ICloseWindow<T>
{
    public Action<T> Close { get; set; }
}
