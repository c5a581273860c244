#pragma warning disable 1591

namespace FenmeNex.Client.FenmeNex_Client_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {
        private string[] _typeNameTable;
        private global::System.Type[] _typeTable;
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
                {
                    return xamlType;
                }
                int typeIndex = LookupTypeIndexByType(type);
                if (typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }
#pragma warning disable IDE0045
                if (xamlType == null || (xamlType is global::Microsoft.UI.Xaml.Markup.XamlUserType xut && xut.IsReturnTypeStub && !xut.IsLocalType))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType typeForForeignUserType = CheckOtherMetadataProvidersForType(type);
                    if (typeForForeignUserType != null)
                    {
                        if (typeForForeignUserType.IsConstructible || xamlType == null)
                        {
                          xamlType = typeForForeignUserType;
                        }
                    }
                }
#pragma warning restore IDE0045
                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }
            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
                {
                    return xamlType;
                }
                int typeIndex = LookupTypeIndexByName(typeName);
                if (typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }
#pragma warning disable IDE0045
                if (xamlType == null || (xamlType is global::Microsoft.UI.Xaml.Markup.XamlUserType xut && xut.IsReturnTypeStub && !xut.IsLocalType))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType typeForForeignUserType = CheckOtherMetadataProvidersForName(typeName);
                    if (typeForForeignUserType != null)
                    {
                        if (typeForForeignUserType.IsConstructible || xamlType == null)
                        {
                          xamlType = typeForForeignUserType;
                        }
                    }
                }
#pragma warning restore IDE0045
                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }
            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }
            global::Microsoft.UI.Xaml.Markup.IXamlMember xamlMember;
            lock (_xamlMembers)
            {
                if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }
                xamlMember = CreateXamlMember(longMemberName);
                if (xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }
            }
            return xamlMember;
        }

        private void InitTypeTables()
        {
            _typeNameTable = new string[94];
            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.XamlControlsResources";
            _typeNameTable[1] = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[2] = "Object";
            _typeNameTable[3] = "Boolean";
            _typeNameTable[4] = "FenmeNex.Client.Controls.PaddockUnlockCelebration";
            _typeNameTable[5] = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[6] = "FenmeNex.Client.Controls.PredictionPanel";
            _typeNameTable[7] = "FenmeNex.Client.Controls.UserStatsDisplay";
            _typeNameTable[8] = "String";
            _typeNameTable[9] = "FenmeNex.Client.Controls.MelralixBrand";
            _typeNameTable[10] = "Double";
            _typeNameTable[11] = "Int32";
            _typeNameTable[12] = "FenmeNex.Client.Controls.MelralixSwitch";
            _typeNameTable[13] = "FenmeNex.Client.Controls.VipModuleMask";
            _typeNameTable[14] = "FenmeNex.Client.Controls.EasterEggBadges";
            _typeNameTable[15] = "Microsoft.UI.Xaml.Controls.WebView2";
            _typeNameTable[16] = "Microsoft.UI.Xaml.FrameworkElement";
            _typeNameTable[17] = "Windows.UI.Color";
            _typeNameTable[18] = "System.ValueType";
            _typeNameTable[19] = "Microsoft.Web.WebView2.Core.CoreWebView2";
            _typeNameTable[20] = "System.Uri";
            _typeNameTable[21] = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[22] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[23] = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[24] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[25] = "FenmeNex.Client.Modules.PaddockDiffusion.PaddockDiffusionWindow";
            _typeNameTable[26] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[27] = "FenmeNex.Client.Modules.PitStops.PitStopWindow";
            _typeNameTable[28] = "FenmeNex.Client.Modules.RaceControl.RaceControlWindow";
            _typeNameTable[29] = "FenmeNex.Client.Modules.Standings.StandingsWindow";
            _typeNameTable[30] = "FenmeNex.Client.Modules.Standings.StandingsViewModel";
            _typeNameTable[31] = "CommunityToolkit.Mvvm.ComponentModel.ObservableObject";
            _typeNameTable[32] = "FenmeNex.Client.Modules.TrackMap.TrackMapWindow";
            _typeNameTable[33] = "Byte";
            _typeNameTable[34] = "FenmeNex.Client.Converters.HexToBrushConverter";
            _typeNameTable[35] = "FenmeNex.Client.Converters.FollowedRowBrushConverter";
            _typeNameTable[36] = "FenmeNex.Client.Converters.RankDeltaBrushConverter";
            _typeNameTable[37] = "FenmeNex.Client.Converters.BooleanToVisibilityConverter";
            _typeNameTable[38] = "Microsoft.UI.Xaml.CornerRadius";
            _typeNameTable[39] = "FenmeNex.Client.Views.LoginWindow";
            _typeNameTable[40] = "Microsoft.UI.Xaml.Controls.PersonPicture";
            _typeNameTable[41] = "Microsoft.UI.Xaml.Media.ImageSource";
            _typeNameTable[42] = "Windows.ApplicationModel.Contacts.Contact";
            _typeNameTable[43] = "Microsoft.UI.Xaml.Controls.PersonPictureTemplateSettings";
            _typeNameTable[44] = "Microsoft.UI.Xaml.Controls.NavigationView";
            _typeNameTable[45] = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[46] = "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode";
            _typeNameTable[47] = "System.Enum";
            _typeNameTable[48] = "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible";
            _typeNameTable[49] = "System.Collections.Generic.IList`1<Object>";
            _typeNameTable[50] = "Microsoft.UI.Xaml.Controls.AutoSuggestBox";
            _typeNameTable[51] = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[52] = "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode";
            _typeNameTable[53] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[54] = "Microsoft.UI.Xaml.Style";
            _typeNameTable[55] = "Microsoft.UI.Xaml.Controls.StyleSelector";
            _typeNameTable[56] = "Microsoft.UI.Xaml.Controls.DataTemplateSelector";
            _typeNameTable[57] = "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode";
            _typeNameTable[58] = "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus";
            _typeNameTable[59] = "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled";
            _typeNameTable[60] = "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings";
            _typeNameTable[61] = "Microsoft.UI.Xaml.Controls.NavigationViewItem";
            _typeNameTable[62] = "Microsoft.UI.Xaml.Controls.NavigationViewItemBase";
            _typeNameTable[63] = "Microsoft.UI.Xaml.Controls.IconElement";
            _typeNameTable[64] = "Microsoft.UI.Xaml.Controls.InfoBadge";
            _typeNameTable[65] = "FenmeNex.Client.Views.ControlCenter.Administration.AdministrationPanel";
            _typeNameTable[66] = "FenmeNex.Client.Views.ControlCenter.AvatarCropDialog";
            _typeNameTable[67] = "Microsoft.UI.Xaml.Controls.ContentDialog";
            _typeNameTable[68] = "Single";
            _typeNameTable[69] = "Microsoft.UI.Xaml.Controls.ProgressBar";
            _typeNameTable[70] = "Microsoft.UI.Xaml.Controls.Primitives.RangeBase";
            _typeNameTable[71] = "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings";
            _typeNameTable[72] = "FenmeNex.Client.Views.ControlCenter.Championship.PodiumCard";
            _typeNameTable[73] = "FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipPanel";
            _typeNameTable[74] = "System.Collections.ObjectModel.ObservableCollection`1<FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel>";
            _typeNameTable[75] = "System.Collections.ObjectModel.Collection`1<FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel>";
            _typeNameTable[76] = "FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel";
            _typeNameTable[77] = "Microsoft.UI.Xaml.Visibility";
            _typeNameTable[78] = "System.Collections.ObjectModel.ObservableCollection`1<FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel>";
            _typeNameTable[79] = "System.Collections.ObjectModel.Collection`1<FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel>";
            _typeNameTable[80] = "FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel";
            _typeNameTable[81] = "FenmeNex.Contracts.Experience.LeaderboardEntry";
            _typeNameTable[82] = "FenmeNex.Client.Views.ControlCenter.Shop.ShopPanel";
            _typeNameTable[83] = "Microsoft.UI.Xaml.Media.RadialGradientBrush";
            _typeNameTable[84] = "Microsoft.UI.Xaml.Media.XamlCompositionBrushBase";
            _typeNameTable[85] = "Windows.Foundation.Collections.IObservableVector`1<Microsoft.UI.Xaml.Media.GradientStop>";
            _typeNameTable[86] = "Microsoft.UI.Xaml.Media.GradientStop";
            _typeNameTable[87] = "Windows.Foundation.Point";
            _typeNameTable[88] = "Microsoft.UI.Composition.CompositionColorSpace";
            _typeNameTable[89] = "Microsoft.UI.Xaml.Media.BrushMappingMode";
            _typeNameTable[90] = "Microsoft.UI.Xaml.Media.GradientSpreadMethod";
            _typeNameTable[91] = "FenmeNex.Client.Views.ControlCenter.ControlCenterWindow";
            _typeNameTable[92] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[93] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";

            _typeTable = new global::System.Type[94];
            _typeTable[0] = typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources);
            _typeTable[1] = typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[2] = typeof(global::System.Object);
            _typeTable[3] = typeof(global::System.Boolean);
            _typeTable[4] = typeof(global::FenmeNex.Client.Controls.PaddockUnlockCelebration);
            _typeTable[5] = typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[6] = typeof(global::FenmeNex.Client.Controls.PredictionPanel);
            _typeTable[7] = typeof(global::FenmeNex.Client.Controls.UserStatsDisplay);
            _typeTable[8] = typeof(global::System.String);
            _typeTable[9] = typeof(global::FenmeNex.Client.Controls.MelralixBrand);
            _typeTable[10] = typeof(global::System.Double);
            _typeTable[11] = typeof(global::System.Int32);
            _typeTable[12] = typeof(global::FenmeNex.Client.Controls.MelralixSwitch);
            _typeTable[13] = typeof(global::FenmeNex.Client.Controls.VipModuleMask);
            _typeTable[14] = typeof(global::FenmeNex.Client.Controls.EasterEggBadges);
            _typeTable[15] = typeof(global::Microsoft.UI.Xaml.Controls.WebView2);
            _typeTable[16] = typeof(global::Microsoft.UI.Xaml.FrameworkElement);
            _typeTable[17] = typeof(global::Windows.UI.Color);
            _typeTable[18] = typeof(global::System.ValueType);
            _typeTable[19] = typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2);
            _typeTable[20] = typeof(global::System.Uri);
            _typeTable[21] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[22] = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[23] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[24] = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[25] = typeof(global::FenmeNex.Client.Modules.PaddockDiffusion.PaddockDiffusionWindow);
            _typeTable[26] = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[27] = typeof(global::FenmeNex.Client.Modules.PitStops.PitStopWindow);
            _typeTable[28] = typeof(global::FenmeNex.Client.Modules.RaceControl.RaceControlWindow);
            _typeTable[29] = typeof(global::FenmeNex.Client.Modules.Standings.StandingsWindow);
            _typeTable[30] = typeof(global::FenmeNex.Client.Modules.Standings.StandingsViewModel);
            _typeTable[31] = typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject);
            _typeTable[32] = typeof(global::FenmeNex.Client.Modules.TrackMap.TrackMapWindow);
            _typeTable[33] = typeof(global::System.Byte);
            _typeTable[34] = typeof(global::FenmeNex.Client.Converters.HexToBrushConverter);
            _typeTable[35] = typeof(global::FenmeNex.Client.Converters.FollowedRowBrushConverter);
            _typeTable[36] = typeof(global::FenmeNex.Client.Converters.RankDeltaBrushConverter);
            _typeTable[37] = typeof(global::FenmeNex.Client.Converters.BooleanToVisibilityConverter);
            _typeTable[38] = typeof(global::Microsoft.UI.Xaml.CornerRadius);
            _typeTable[39] = typeof(global::FenmeNex.Client.Views.LoginWindow);
            _typeTable[40] = typeof(global::Microsoft.UI.Xaml.Controls.PersonPicture);
            _typeTable[41] = typeof(global::Microsoft.UI.Xaml.Media.ImageSource);
            _typeTable[42] = typeof(global::Windows.ApplicationModel.Contacts.Contact);
            _typeTable[43] = typeof(global::Microsoft.UI.Xaml.Controls.PersonPictureTemplateSettings);
            _typeTable[44] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationView);
            _typeTable[45] = typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[46] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode);
            _typeTable[47] = typeof(global::System.Enum);
            _typeTable[48] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible);
            _typeTable[49] = typeof(global::System.Collections.Generic.IList<global::System.Object>);
            _typeTable[50] = typeof(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox);
            _typeTable[51] = typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[52] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode);
            _typeTable[53] = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[54] = typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[55] = typeof(global::Microsoft.UI.Xaml.Controls.StyleSelector);
            _typeTable[56] = typeof(global::Microsoft.UI.Xaml.Controls.DataTemplateSelector);
            _typeTable[57] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode);
            _typeTable[58] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus);
            _typeTable[59] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled);
            _typeTable[60] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings);
            _typeTable[61] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem);
            _typeTable[62] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase);
            _typeTable[63] = typeof(global::Microsoft.UI.Xaml.Controls.IconElement);
            _typeTable[64] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge);
            _typeTable[65] = typeof(global::FenmeNex.Client.Views.ControlCenter.Administration.AdministrationPanel);
            _typeTable[66] = typeof(global::FenmeNex.Client.Views.ControlCenter.AvatarCropDialog);
            _typeTable[67] = typeof(global::Microsoft.UI.Xaml.Controls.ContentDialog);
            _typeTable[68] = typeof(global::System.Single);
            _typeTable[69] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar);
            _typeTable[70] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase);
            _typeTable[71] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings);
            _typeTable[72] = typeof(global::FenmeNex.Client.Views.ControlCenter.Championship.PodiumCard);
            _typeTable[73] = typeof(global::FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipPanel);
            _typeTable[74] = typeof(global::System.Collections.ObjectModel.ObservableCollection<global::FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel>);
            _typeTable[75] = typeof(global::System.Collections.ObjectModel.Collection<global::FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel>);
            _typeTable[76] = typeof(global::FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel);
            _typeTable[77] = typeof(global::Microsoft.UI.Xaml.Visibility);
            _typeTable[78] = typeof(global::System.Collections.ObjectModel.ObservableCollection<global::FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel>);
            _typeTable[79] = typeof(global::System.Collections.ObjectModel.Collection<global::FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel>);
            _typeTable[80] = typeof(global::FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel);
            _typeTable[81] = typeof(global::FenmeNex.Contracts.Experience.LeaderboardEntry);
            _typeTable[82] = typeof(global::FenmeNex.Client.Views.ControlCenter.Shop.ShopPanel);
            _typeTable[83] = typeof(global::Microsoft.UI.Xaml.Media.RadialGradientBrush);
            _typeTable[84] = typeof(global::Microsoft.UI.Xaml.Media.XamlCompositionBrushBase);
            _typeTable[85] = typeof(global::Windows.Foundation.Collections.IObservableVector<global::Microsoft.UI.Xaml.Media.GradientStop>);
            _typeTable[86] = typeof(global::Microsoft.UI.Xaml.Media.GradientStop);
            _typeTable[87] = typeof(global::Windows.Foundation.Point);
            _typeTable[88] = typeof(global::Microsoft.UI.Composition.CompositionColorSpace);
            _typeTable[89] = typeof(global::Microsoft.UI.Xaml.Media.BrushMappingMode);
            _typeTable[90] = typeof(global::Microsoft.UI.Xaml.Media.GradientSpreadMethod);
            _typeTable[91] = typeof(global::FenmeNex.Client.Views.ControlCenter.ControlCenterWindow);
            _typeTable[92] = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[93] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);
        }

        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if (0 == string.CompareOrdinal(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_0_XamlControlsResources() => new global::Microsoft.UI.Xaml.Controls.XamlControlsResources();
        private object Activate_4_PaddockUnlockCelebration() => new global::FenmeNex.Client.Controls.PaddockUnlockCelebration();
        private object Activate_6_PredictionPanel() => new global::FenmeNex.Client.Controls.PredictionPanel();
        private object Activate_7_UserStatsDisplay() => new global::FenmeNex.Client.Controls.UserStatsDisplay();
        private object Activate_9_MelralixBrand() => new global::FenmeNex.Client.Controls.MelralixBrand();
        private object Activate_12_MelralixSwitch() => new global::FenmeNex.Client.Controls.MelralixSwitch();
        private object Activate_13_VipModuleMask() => new global::FenmeNex.Client.Controls.VipModuleMask();
        private object Activate_14_EasterEggBadges() => new global::FenmeNex.Client.Controls.EasterEggBadges();
        private object Activate_15_WebView2() => new global::Microsoft.UI.Xaml.Controls.WebView2();
        private object Activate_21_ProgressRing() => new global::Microsoft.UI.Xaml.Controls.ProgressRing();
        private object Activate_30_StandingsViewModel() => new global::FenmeNex.Client.Modules.Standings.StandingsViewModel();
        private object Activate_34_HexToBrushConverter() => new global::FenmeNex.Client.Converters.HexToBrushConverter();
        private object Activate_35_FollowedRowBrushConverter() => new global::FenmeNex.Client.Converters.FollowedRowBrushConverter();
        private object Activate_36_RankDeltaBrushConverter() => new global::FenmeNex.Client.Converters.RankDeltaBrushConverter();
        private object Activate_37_BooleanToVisibilityConverter() => new global::FenmeNex.Client.Converters.BooleanToVisibilityConverter();
        private object Activate_40_PersonPicture() => new global::Microsoft.UI.Xaml.Controls.PersonPicture();
        private object Activate_42_Contact() => new global::Windows.ApplicationModel.Contacts.Contact();
        private object Activate_44_NavigationView() => new global::Microsoft.UI.Xaml.Controls.NavigationView();
        private object Activate_60_NavigationViewTemplateSettings() => new global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings();
        private object Activate_61_NavigationViewItem() => new global::Microsoft.UI.Xaml.Controls.NavigationViewItem();
        private object Activate_64_InfoBadge() => new global::Microsoft.UI.Xaml.Controls.InfoBadge();
        private object Activate_65_AdministrationPanel() => new global::FenmeNex.Client.Views.ControlCenter.Administration.AdministrationPanel();
        private object Activate_66_AvatarCropDialog() => new global::FenmeNex.Client.Views.ControlCenter.AvatarCropDialog();
        private object Activate_69_ProgressBar() => new global::Microsoft.UI.Xaml.Controls.ProgressBar();
        private object Activate_72_PodiumCard() => new global::FenmeNex.Client.Views.ControlCenter.Championship.PodiumCard();
        private object Activate_73_ChampionshipPanel() => new global::FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipPanel();
        private object Activate_74_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel>();
        private object Activate_75_Collection() => new global::System.Collections.ObjectModel.Collection<global::FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel>();
        private object Activate_76_ChampionshipEntryViewModel() => new global::FenmeNex.Client.Views.ControlCenter.Championship.ChampionshipEntryViewModel();
        private object Activate_78_ObservableCollection() => new global::System.Collections.ObjectModel.ObservableCollection<global::FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel>();
        private object Activate_79_Collection() => new global::System.Collections.ObjectModel.Collection<global::FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel>();
        private object Activate_80_ExperienceLeaderboardEntryViewModel() => new global::FenmeNex.Client.Views.ControlCenter.Championship.ExperienceLeaderboardEntryViewModel();
        private object Activate_81_LeaderboardEntry() => new global::FenmeNex.Contracts.Experience.LeaderboardEntry();
        private object Activate_82_ShopPanel() => new global::FenmeNex.Client.Views.ControlCenter.Shop.ShopPanel();
        private object Activate_83_RadialGradientBrush() => new global::Microsoft.UI.Xaml.Media.RadialGradientBrush();
        private object Activate_92_TreeViewNode() => new global::Microsoft.UI.Xaml.Controls.TreeViewNode();
        private void StaticInitializer_0_XamlControlsResources() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        private void StaticInitializer_4_PaddockUnlockCelebration() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Controls.PaddockUnlockCelebration).TypeHandle);
        private void StaticInitializer_6_PredictionPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Controls.PredictionPanel).TypeHandle);
        private void StaticInitializer_7_UserStatsDisplay() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Controls.UserStatsDisplay).TypeHandle);
        private void StaticInitializer_9_MelralixBrand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Controls.MelralixBrand).TypeHandle);
        private void StaticInitializer_12_MelralixSwitch() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Controls.MelralixSwitch).TypeHandle);
        private void StaticInitializer_13_VipModuleMask() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Controls.VipModuleMask).TypeHandle);
        private void StaticInitializer_14_EasterEggBadges() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Controls.EasterEggBadges).TypeHandle);
        private void StaticInitializer_15_WebView2() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.WebView2).TypeHandle);
        private void StaticInitializer_17_Color() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        private void StaticInitializer_18_ValueType() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        private void StaticInitializer_19_CoreWebView2() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2).TypeHandle);
        private void StaticInitializer_20_Uri() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Uri).TypeHandle);
        private void StaticInitializer_21_ProgressRing() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);
        private void StaticInitializer_23_ProgressRingTemplateSettings() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);
        private void StaticInitializer_25_PaddockDiffusionWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Modules.PaddockDiffusion.PaddockDiffusionWindow).TypeHandle);
        private void StaticInitializer_27_PitStopWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Modules.PitStops.PitStopWindow).TypeHandle);
        private void StaticInitializer_28_RaceControlWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Modules.RaceControl.RaceControlWindow).TypeHandle);
        private void StaticInitializer_29_StandingsWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Modules.Standings.StandingsWindow).TypeHandle);
        private void StaticInitializer_30_StandingsViewModel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FenmeNex.Client.Modules.Standings.StandingsViewModel).TypeHandle);
        private void StaticInitializer_31_ObservableObject() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject).TypeHandle);
    }
}
