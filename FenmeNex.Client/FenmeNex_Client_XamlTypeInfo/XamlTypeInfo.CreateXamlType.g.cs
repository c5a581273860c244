#pragma warning disable 1591
namespace FenmeNex.Client.FenmeNex_Client_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType xamlUserType = null;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];

            switch (typeIndex)
            {
                case 0: // Microsoft.UI.Xaml.Controls.XamlControlsResources
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                        xamlUserType.Activator = Activate_0_XamlControlsResources;
                        xamlUserType.AddMemberName("UseCompactResources");
                        xamlUserType.StaticInitializer = StaticInitializer_0_XamlControlsResources;
                        xamlUserType.DictionaryAdd = MapAdd_0_XamlControlsResources;
                        xamlType = xamlUserType;
                    }
                    break;

                case 1:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 2:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 3:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 4: // FenmeNex.Client.PaddockUnlockCelebration
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_4_PaddockUnlockCelebration;
                        xamlUserType.StaticInitializer = StaticInitializer_4_PaddockUnlockCelebration;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 5:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 6: // FenmeNex.Client.Views.ControlCenter.Administration.PredictionPanel
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_6_PredictionPanel;
                        xamlUserType.StaticInitializer = StaticInitializer_6_PredictionPanel;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 7: // FenmeNex.Client.Views.ControlCenter.Administration.UserStatsDisplay
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_7_UserStatsDisplay;
                        xamlUserType.AddMemberName("TotalText");
                        xamlUserType.AddMemberName("OnlineText");
                        xamlUserType.StaticInitializer = StaticInitializer_7_UserStatsDisplay;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 8:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 9: // FenmeNex.Client.Views.MelralixBrand
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_9_MelralixBrand;
                        xamlUserType.AddMemberName("LogoSize");
                        xamlUserType.AddMemberName("WordmarkSize");
                        xamlUserType.AddMemberName("LetterSpacing");
                        xamlUserType.AddMemberName("BrandSpacing");
                        xamlUserType.StaticInitializer = StaticInitializer_9_MelralixBrand;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 10:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 11:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 12: // FenmeNex.Client.Views.MelralixSwitch
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_12_MelralixSwitch;
                        xamlUserType.AddMemberName("IsOn");
                        xamlUserType.StaticInitializer = StaticInitializer_12_MelralixSwitch;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 13: // FenmeNex.Client.Views.VipModuleMask
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_13_VipModuleMask;
                        xamlUserType.StaticInitializer = StaticInitializer_13_VipModuleMask;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 14: // FenmeNex.Client.Views.ControlCenter.Championship.EasterEggBadges
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_14_EasterEggBadges;
                        xamlUserType.AddMemberName("Keys");
                        xamlUserType.AddMemberName("BadgeSize");
                        xamlUserType.StaticInitializer = StaticInitializer_14_EasterEggBadges;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 15: // Microsoft.UI.Xaml.Controls.WebView2
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                        xamlUserType.Activator = Activate_15_WebView2;
                        xamlUserType.AddMemberName("DefaultBackgroundColor");
                        xamlUserType.AddMemberName("CanGoBack");
                        xamlUserType.AddMemberName("CanGoForward");
                        xamlUserType.AddMemberName("CoreWebView2");
                        xamlUserType.AddMemberName("Source");
                        xamlUserType.StaticInitializer = StaticInitializer_15_WebView2;
                        xamlType = xamlUserType;
                    }
                    break;

                case 16:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 17: // Windows.UI.Color
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        xamlUserType.AddMemberName("A");
                        xamlUserType.AddMemberName("R");
                        xamlUserType.AddMemberName("G");
                        xamlUserType.AddMemberName("B");
                        xamlUserType.StaticInitializer = StaticInitializer_17_Color;
                        xamlType = xamlUserType;
                    }
                    break;

                case 18: // System.ValueType
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_18_ValueType;
                        xamlType = xamlUserType;
                    }
                    break;

                case 19: // Microsoft.Web.WebView2.Core.CoreWebView2
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_19_CoreWebView2;
                        xamlType = xamlUserType;
                    }
                    break;

                case 20: // System.Uri
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_20_Uri;
                        xamlType = xamlUserType;
                    }
                    break;

                case 21: // Microsoft.UI.Xaml.Controls.ProgressRing
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        xamlUserType.Activator = Activate_21_ProgressRing;
                        xamlUserType.AddMemberName("IsActive");
                        xamlUserType.AddMemberName("IsIndeterminate");
                        xamlUserType.AddMemberName("Maximum");
                        xamlUserType.AddMemberName("Minimum");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlUserType.AddMemberName("Value");
                        xamlUserType.StaticInitializer = StaticInitializer_21_ProgressRing;
                        xamlType = xamlUserType;
                    }
                    break;

                case 22:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 23: // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_23_ProgressRingTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 24:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 25: // PaddockDiffusionWindow
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        xamlUserType.AddMemberName("IsPlaybackAdvancing");
                        xamlUserType.AddMemberName("IsNotificationActive");
                        xamlUserType.StaticInitializer = StaticInitializer_25_PaddockDiffusionWindow;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 26:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 27: // FenmeNex.Client.Views.ControlCenter.Championship.PitStopWindow
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        xamlUserType.StaticInitializer = StaticInitializer_27_PitStopWindow;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 28: // FenmeNex.Client.Views.ControlCenter.Championship.RaceControlWindow
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        xamlUserType.StaticInitializer = StaticInitializer_28_RaceControlWindow;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 29: // FenmeNex.Client.Views.ControlCenter.Championship.StandingsWindow
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        xamlUserType.AddMemberName("ViewModel");
                        xamlUserType.StaticInitializer = StaticInitializer_29_StandingsWindow;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 30: // FenmeNex.Client.Views.ControlCenter.Championship.StandingsViewModel
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_30_StandingsViewModel;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 31: // CommunityToolkit.Mvvm.ComponentModel.ObservableObject
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.StaticInitializer = StaticInitializer_31_ObservableObject;
                        xamlType = xamlUserType;
                    }
                    break;

                case 32: // FenmeNex.Client.Views.ControlCenter.Championship.TrackMapWindow
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        xamlUserType.StaticInitializer = StaticInitializer_32_TrackMapWindow;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 33: // System.Byte
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_33_Byte;
                        xamlType = xamlUserType;
                    }
                    break;

                case 34: // HexToBrushConverter
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_34_HexToBrushConverter;
                        xamlUserType.StaticInitializer = StaticInitializer_34_HexToBrushConverter;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 35: // FenmeNex.Client.Views.FollowedRowBrushConverter
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_35_FollowedRowBrushConverter;
                        xamlUserType.StaticInitializer = StaticInitializer_35_FollowedRowBrushConverter;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 36: // FenmeNex.Client.Views.ControlCenter.Overview.RankDeltaBrushConverter
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_36_RankDeltaBrushConverter;
                        xamlUserType.StaticInitializer = StaticInitializer_36_RankDeltaBrushConverter;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 37: // BooleanToVisibilityConverter
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_37_BooleanToVisibilityConverter;
                        xamlUserType.StaticInitializer = StaticInitializer_37_BooleanToVisibilityConverter;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 38: // Microsoft.UI.Xaml.CornerRadius
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        xamlUserType.AddMemberName("TopLeft");
                        xamlUserType.AddMemberName("TopRight");
                        xamlUserType.AddMemberName("BottomRight");
                        xamlUserType.AddMemberName("BottomLeft");
                        xamlUserType.StaticInitializer = StaticInitializer_38_CornerRadius;
                        xamlType = xamlUserType;
                    }
                    break;

                case 39: // FenmeNex.Client.Views.LoginWindow
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        xamlUserType.StaticInitializer = StaticInitializer_39_LoginWindow;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 40: // Microsoft.UI.Xaml.Controls.PersonPicture
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        xamlUserType.Activator = Activate_40_PersonPicture;
                        xamlUserType.AddMemberName("ProfilePicture");
                        xamlUserType.AddMemberName("DisplayName");
                        xamlUserType.AddMemberName("BadgeGlyph");
                        xamlUserType.AddMemberName("BadgeImageSource");
                        xamlUserType.AddMemberName("BadgeNumber");
                        xamlUserType.AddMemberName("BadgeText");
                        xamlUserType.AddMemberName("Contact");
                        xamlUserType.AddMemberName("Initials");
                        xamlUserType.AddMemberName("IsGroup");
                        xamlUserType.AddMemberName("PreferSmallImage");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlUserType.StaticInitializer = StaticInitializer_40_PersonPicture;
                        xamlType = xamlUserType;
                    }
                    break;

                case 41:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 42: // Contact
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_42_Contact;
                        xamlType = xamlUserType;
                    }
                    break;

                case 43: // Microsoft.UI.Xaml.Controls.PersonPictureTemplateSettings
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_43_PersonPictureTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 44: // Microsoft.UI.Xaml.Controls.NavigationView
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                        xamlUserType.Activator = Activate_44_NavigationView;
                        xamlUserType.AddMemberName("PaneDisplayMode");
                        xamlUserType.AddMemberName("IsSettingsVisible");
                        xamlUserType.AddMemberName("IsBackButtonVisible");
                        xamlUserType.AddMemberName("AlwaysShowHeader");
                        xamlUserType.AddMemberName("MenuItems");
                        xamlUserType.AddMemberName("AutoSuggestBox");
                        xamlUserType.AddMemberName("CompactModeThresholdWidth");
                        xamlUserType.AddMemberName("CompactPaneLength");
                        xamlUserType.AddMemberName("ContentOverlay");
                        xamlUserType.AddMemberName("DisplayMode");
                        xamlUserType.AddMemberName("ExpandedModeThresholdWidth");
                        xamlUserType.AddMemberName("FooterMenuItems");
                        xamlUserType.AddMemberName("FooterMenuItemsSource");
                        xamlUserType.AddMemberName("Header");
                        xamlUserType.AddMemberName("HeaderTemplate");
                        xamlUserType.AddMemberName("IsBackEnabled");
                        xamlUserType.AddMemberName("IsPaneOpen");
                        xamlUserType.AddMemberName("IsPaneToggleButtonVisible");
                        xamlUserType.AddMemberName("IsPaneVisible");
                        xamlUserType.AddMemberName("IsTitleBarAutoPaddingEnabled");
                        xamlUserType.AddMemberName("MenuItemContainerStyle");
                        xamlUserType.AddMemberName("MenuItemContainerStyleSelector");
                        xamlUserType.AddMemberName("MenuItemTemplate");
                        xamlUserType.AddMemberName("MenuItemTemplateSelector");
                        xamlUserType.AddMemberName("MenuItemsSource");
                        xamlUserType.AddMemberName("OpenPaneLength");
                        xamlUserType.AddMemberName("OverflowLabelMode");
                        xamlUserType.AddMemberName("PaneCustomContent");
                        xamlUserType.AddMemberName("PaneFooter");
                        xamlUserType.AddMemberName("PaneHeader");
                        xamlUserType.AddMemberName("PaneTitle");
                        xamlUserType.AddMemberName("PaneToggleButtonStyle");
                        xamlUserType.AddMemberName("SelectedItem");
                        xamlUserType.AddMemberName("SelectionFollowsFocus");
                        xamlUserType.AddMemberName("SettingsItem");
                        xamlUserType.AddMemberName("ShoulderNavigationEnabled");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlUserType.StaticInitializer = StaticInitializer_44_NavigationView;
                        xamlType = xamlUserType;
                    }
                    break;

                case 45:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 46: // Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        xamlUserType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                        xamlUserType.AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                        xamlUserType.AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                        xamlUserType.AddEnumValue("LeftCompact", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                        xamlUserType.AddEnumValue("LeftMinimal", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                        xamlUserType.StaticInitializer = StaticInitializer_46_NavigationViewPaneDisplayMode;
                        xamlType = xamlUserType;
                    }
                    break;

                case 47: // System.Enum
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                        xamlUserType.StaticInitializer = StaticInitializer_47_Enum;
                        xamlType = xamlUserType;
                    }
                    break;

                case 48: // Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        xamlUserType.AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                        xamlUserType.AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                        xamlUserType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                        xamlUserType.StaticInitializer = StaticInitializer_48_NavigationViewBackButtonVisible;
                        xamlType = xamlUserType;
                    }
                    break;

                case 49: // IList`1
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.CollectionAdd = VectorAdd_49_IList;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_49_IList;
                        xamlType = xamlUserType;
                    }
                    break;

                case 50:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 51:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 52: // Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        xamlUserType.AddEnumValue("Minimal", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                        xamlUserType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                        xamlUserType.AddEnumValue("Expanded", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                        xamlUserType.StaticInitializer = StaticInitializer_52_NavigationViewDisplayMode;
                        xamlType = xamlUserType;
                    }
                    break;

                case 53:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 54:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 55:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 56:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 57: // Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        xamlUserType.AddEnumValue("MoreLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                        xamlUserType.AddEnumValue("NoLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                        xamlUserType.StaticInitializer = StaticInitializer_57_NavigationViewOverflowLabelMode;
                        xamlType = xamlUserType;
                    }
                    break;

                case 58: // Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        xamlUserType.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                        xamlUserType.AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                        xamlUserType.StaticInitializer = StaticInitializer_58_NavigationViewSelectionFollowsFocus;
                        xamlType = xamlUserType;
                    }
                    break;

                case 59: // Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        xamlUserType.AddEnumValue("WhenSelectionFollowsFocus", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                        xamlUserType.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                        xamlUserType.AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                        xamlUserType.StaticInitializer = StaticInitializer_59_NavigationViewShoulderNavigationEnabled;
                        xamlType = xamlUserType;
                    }
                    break;

                case 60: // Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_60_NavigationViewTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 61: // Microsoft.UI.Xaml.Controls.NavigationViewItem
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                        xamlUserType.Activator = Activate_61_NavigationViewItem;
                        xamlUserType.AddMemberName("Icon");
                        xamlUserType.AddMemberName("CompactPaneLength");
                        xamlUserType.AddMemberName("HasUnrealizedChildren");
                        xamlUserType.AddMemberName("InfoBadge");
                        xamlUserType.AddMemberName("IsChildSelected");
                        xamlUserType.AddMemberName("IsExpanded");
                        xamlUserType.AddMemberName("MenuItems");
                        xamlUserType.AddMemberName("MenuItemsSource");
                        xamlUserType.AddMemberName("SelectsOnInvoked");
                        xamlUserType.StaticInitializer = StaticInitializer_61_NavigationViewItem;
                        xamlType = xamlUserType;
                    }
                    break;

                case 62: // Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                        xamlUserType.AddMemberName("IsSelected");
                        xamlUserType.StaticInitializer = StaticInitializer_62_NavigationViewItemBase;
                        xamlType = xamlUserType;
                    }
                    break;

                case 63:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 64: // Microsoft.UI.Xaml.Controls.InfoBadge
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_64_InfoBadge;
                        xamlType = xamlUserType;
                    }
                    break;

                case 65: // FenmeNex.Client.Views.ControlCenter.Administration.AdministrationPanel
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_65_AdministrationPanel;
                        xamlUserType.StaticInitializer = StaticInitializer_65_AdministrationPanel;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 66: // FenmeNex.Client.Views.ControlCenter.Administration.AvatarCropDialog
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                        xamlUserType.Activator = Activate_66_AvatarCropDialog;
                        xamlUserType.AddMemberName("CropZoom");
                        xamlUserType.AddMemberName("CropOffsetX");
                        xamlUserType.AddMemberName("CropOffsetY");
                        xamlUserType.AddMemberName("CropRotationDegrees");
                        xamlUserType.StaticInitializer = StaticInitializer_66_AvatarCropDialog;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 67:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 68:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 69: // Microsoft.UI.Xaml.Controls.ProgressBar
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                        xamlUserType.Activator = Activate_69_ProgressBar;
                        xamlUserType.AddMemberName("IsIndeterminate");
                        xamlUserType.AddMemberName("ShowError");
                        xamlUserType.AddMemberName("ShowPaused");
                        xamlUserType.AddMemberName("TemplateSettings");
                        xamlUserType.StaticInitializer = StaticInitializer_69_ProgressBar;
                        xamlType = xamlUserType;
                    }
                    break;

                case 70:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 71: // Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_71_ProgressBarTemplateSettings;
                        xamlType = xamlUserType;
                    }
                    break;

                case 72: // FenmeNex.Client.Views.ControlCenter.Championship.PodiumCard
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_72_PodiumCard;
                        xamlUserType.StaticInitializer = StaticInitializer_72_PodiumCard;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 73: // FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipPanel
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_73_ChampionshipPanel;
                        xamlUserType.AddMemberName("Entries");
                        xamlUserType.AddMemberName("ExperienceEntries");
                        xamlUserType.StaticInitializer = StaticInitializer_73_ChampionshipPanel;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 74: // ObservableCollection`1
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel>"));
                        xamlUserType.CollectionAdd = VectorAdd_74_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_74_ObservableCollection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 75: // Collection`1
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_75_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_75_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_75_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 76: // FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_76_ChampionshipEntryViewModel;
                        xamlUserType.AddMemberName("Position");
                        xamlUserType.AddMemberName("Title");
                        xamlUserType.AddMemberName("Subtitle");
                        xamlUserType.AddMemberName("Initials");
                        xamlUserType.AddMemberName("PointsText");
                        xamlUserType.AddMemberName("WinsText");
                        xamlUserType.AddMemberName("ColorHex");
                        xamlUserType.AddMemberName("IsTeam");
                        xamlUserType.AddMemberName("IsVip");
                        xamlUserType.AddMemberName("EasterEggKeys");
                        xamlUserType.AddMemberName("AvatarBackgroundHex");
                        xamlUserType.AddMemberName("ImageSource");
                        xamlUserType.AddMemberName("RankImageSource");
                        xamlUserType.AddMemberName("PositionChange");
                        xamlUserType.AddMemberName("ChangeText");
                        xamlUserType.AddMemberName("ChangeColorHex");
                        xamlUserType.AddMemberName("InitialsVisibility");
                        xamlUserType.StaticInitializer = StaticInitializer_76_ChampionshipEntryViewModel;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 77:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 78: // ObservableCollection`1
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel>"));
                        xamlUserType.CollectionAdd = VectorAdd_78_ObservableCollection;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_78_ObservableCollection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 79: // Collection`1
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_79_Collection;
                        xamlUserType.CollectionAdd = VectorAdd_79_Collection;
                        xamlUserType.StaticInitializer = StaticInitializer_79_Collection;
                        xamlType = xamlUserType;
                    }
                    break;

                case 80: // FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.Activator = Activate_80_ExperienceLeaderboardEntryViewModel;
                        xamlUserType.AddMemberName("Source");
                        xamlUserType.AddMemberName("Rank");
                        xamlUserType.AddMemberName("Username");
                        xamlUserType.AddMemberName("EasterEggKeys");
                        xamlUserType.AddMemberName("Level");
                        xamlUserType.AddMemberName("LevelText");
                        xamlUserType.AddMemberName("TotalXpText");
                        xamlUserType.AddMemberName("Initials");
                        xamlUserType.AddMemberName("IsCurrentUser");
                        xamlUserType.AddMemberName("CurrentUserText");
                        xamlUserType.AddMemberName("RankName");
                        xamlUserType.AddMemberName("VipVisibility");
                        xamlUserType.AddMemberName("RankImage");
                        xamlUserType.AddMemberName("RankVisibility");
                        xamlUserType.AddMemberName("CardBackgroundHex");
                        xamlUserType.AddMemberName("CardBorderHex");
                        xamlUserType.AddMemberName("AvatarImage");
                        xamlUserType.AddMemberName("AvatarVisibility");
                        xamlUserType.AddMemberName("InitialsVisibility");
                        xamlUserType.AddMemberName("ProgressMaximum");
                        xamlUserType.AddMemberName("ProgressValue");
                        xamlUserType.AddMemberName("ProgressText");
                        xamlUserType.StaticInitializer = StaticInitializer_80_ExperienceLeaderboardEntryViewModel;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 81: // LeaderboardEntry
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_81_LeaderboardEntry;
                        xamlType = xamlUserType;
                    }
                    break;

                case 82: // FenmeNex.Client.Views.ControlCenter.Championship.ShopPanel
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                        xamlUserType.Activator = Activate_82_ShopPanel;
                        xamlUserType.StaticInitializer = StaticInitializer_82_ShopPanel;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 83: // Microsoft.UI.Xaml.Media.RadialGradientBrush
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Media.XamlCompositionBrushBase"));
                        xamlUserType.Activator = Activate_83_RadialGradientBrush;
                        xamlUserType.AddMemberName("GradientStops");
                        xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Media.RadialGradientBrush.GradientStops");
                        xamlUserType.AddMemberName("Center");
                        xamlUserType.AddMemberName("GradientOrigin");
                        xamlUserType.AddMemberName("InterpolationSpace");
                        xamlUserType.AddMemberName("MappingMode");
                        xamlUserType.AddMemberName("RadiusX");
                        xamlUserType.AddMemberName("RadiusY");
                        xamlUserType.AddMemberName("SpreadMethod");
                        xamlUserType.StaticInitializer = StaticInitializer_83_RadialGradientBrush;
                        xamlType = xamlUserType;
                    }
                    break;

                case 84:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 85: // IObservableVector`1
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.CollectionAdd = VectorAdd_85_IObservableVector;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_85_IObservableVector;
                        xamlType = xamlUserType;
                    }
                    break;

                case 86:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 87:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 88: // Microsoft.UI.Composition.CompositionColorSpace
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                        xamlUserType.AddEnumValue("Auto", global::Microsoft.UI.Composition.CompositionColorSpace.Auto);
                        xamlUserType.AddEnumValue("Hsl", global::Microsoft.UI.Composition.CompositionColorSpace.Hsl);
                        xamlUserType.AddEnumValue("Rgb", global::Microsoft.UI.Composition.CompositionColorSpace.Rgb);
                        xamlUserType.AddEnumValue("HslLinear", global::Microsoft.UI.Composition.CompositionColorSpace.HslLinear);
                        xamlUserType.AddEnumValue("RgbLinear", global::Microsoft.UI.Composition.CompositionColorSpace.RgbLinear);
                        xamlUserType.StaticInitializer = StaticInitializer_88_CompositionColorSpace;
                        xamlType = xamlUserType;
                    }
                    break;

                case 89:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 90:
                    {
                        xamlType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                    }
                    break;

                case 91: // FenmeNex.Client.Views.ControlCenter.ControlCenterWindow
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                        xamlUserType.StaticInitializer = StaticInitializer_91_ControlCenterWindow;
                        xamlUserType.SetIsLocalType();
                        xamlType = xamlUserType;
                    }
                    break;

                case 92: // Microsoft.UI.Xaml.Controls.TreeViewNode
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                        xamlUserType.Activator = Activate_92_TreeViewNode;
                        xamlUserType.AddMemberName("Children");
                        xamlUserType.AddMemberName("Content");
                        xamlUserType.AddMemberName("Depth");
                        xamlUserType.AddMemberName("HasChildren");
                        xamlUserType.AddMemberName("HasUnrealizedChildren");
                        xamlUserType.AddMemberName("IsExpanded");
                        xamlUserType.AddMemberName("Parent");
                        xamlUserType.SetIsBindable();
                        xamlUserType.StaticInitializer = StaticInitializer_92_TreeViewNode;
                        xamlType = xamlUserType;
                    }
                    break;

                case 93: // IList`1
                    {
                        xamlUserType = new global::FenmeNex.Client.FenmeNex_Client_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                        xamlUserType.CollectionAdd = VectorAdd_93_IList;
                        xamlUserType.SetIsReturnTypeStub();
                        xamlUserType.StaticInitializer = StaticInitializer_93_IList;
                        xamlType = xamlUserType;
                    }
                    break;
            }
            return xamlType;
        }
    }
}
#pragma warning restore 1591
