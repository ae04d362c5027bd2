/*
 * A window that, once shown, has its settings editor view model load the settings of the
 * QPostureScan scope.
 */
using System;
using System.Windows;
using Gallabex.BaseDataTypes.Settings;

namespace App.Views
{
    [TypeReference(typeof(SettingsEditorViewModel))]
    public sealed partial class PostureScanWindow : Window
    {
        public PostureScanWindow()
        {
            InitializeComponent();
            Loaded += async delegate
              {
                  // DataContext must already be a SettingsEditorViewModel when Loaded fires, or
                  // this cast or call throws.
                  await ((SettingsEditorViewModel)DataContext).LoadSettingsByScope(new[] { SettingScope.QPostureScan });
              };
        }
    }
}
