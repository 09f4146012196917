/*
 * Progress control that shows its animation through visual states: IsIndeterminate true selects
 * the "Indeterminate" state and false selects "Determinate". The state is set when the template is
 * applied and again on every change of the property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Microsoft.Phone.Controls
{
public class PerformanceProgressBar : Control
{
#region Dependency Properties

public static readonly DependencyProperty IsIndeterminateProperty =
DependencyProperty.Register("IsIndeterminate",
typeof(bool),
typeof(PerformanceProgressBar),
new PropertyMetadata(OnIsIndeterminatePropertyChanged));

public bool IsIndeterminate
{
get
{
return (bool)this.GetValue(PerformanceProgressBar.IsIndeterminateProperty);
}
set
{
this.SetValue(PerformanceProgressBar.IsIndeterminateProperty, value);
}
}

#endregion

public PerformanceProgressBar()
{
DefaultStyleKey = typeof(PerformanceProgressBar);
}

/// <summary>
/// A value set before the template exists has no states to reach yet, so it is applied again once
/// the template is loaded.
/// </summary>
public override void OnApplyTemplate()
{
base.OnApplyTemplate();
UpdateIsIndeterminate();
}

private static void OnIsIndeterminatePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
{
PerformanceProgressBar progressBar = (PerformanceProgressBar)dependencyObject;
progressBar.UpdateIsIndeterminate();
}

private void UpdateIsIndeterminate()
{
if (this.IsIndeterminate)
{
VisualStateManager.GoToState(this, "Indeterminate", true);
}
else
{
VisualStateManager.GoToState(this, "Determinate", true);
}
}
}
}
