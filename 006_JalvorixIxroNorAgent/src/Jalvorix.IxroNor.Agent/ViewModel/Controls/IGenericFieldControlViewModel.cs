/*
 * Describes the view model behind a generic field: its Field, display label, required marker and
 * error state, plus validation and a value setter that reports success as a bool and failure
 * through an out exception.
 */
using System;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Enums;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls;

public interface IGenericFieldControlViewModel
{
    public Field Field { get; }
    public string Label { get; set; }
    public string RequiredMarker { get; set; }
    public string ErrorMessage { get; set; }
    public bool IsError { get; set; }
    public bool IsValid();
    public bool TrySetValue(object value, out Exception ex, bool isAutofill = false);
}
