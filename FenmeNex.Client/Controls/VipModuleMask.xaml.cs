/*
 * A user control that re-raises its shop button click as ShopRequested, leaving the response to
 * subscribers.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenmeNex.Client.Controls;

public sealed partial class VipModuleMask : UserControl
{
    public event EventHandler? ShopRequested;
    public VipModuleMask() => InitializeComponent();
    private void OnShopClicked(object sender, RoutedEventArgs e) => ShopRequested?.Invoke(this, EventArgs.Empty);
}
