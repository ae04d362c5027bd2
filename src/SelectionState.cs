/*
 * Holds a current ThemeSet plus pending and history sequences of ThemeSet. Any caller can read
 * them, but only code in the same assembly can replace them through the internal setters. Nothing
 * here keeps the three values consistent with one another.
 */
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

public sealed class SelectionState
{
    /// <summary>
    /// Starts at ThemeSet.Default, so GetCurrentItem returns that until SetCurrentItem runs.
    /// </summary>
    private ThemeSet currentItem = ThemeSet.Default;

    /// <summary>
    /// Both sequences start empty rather than null, so they can be enumerated before any setter
    /// call.
    /// </summary>
    private IEnumerable<ThemeSet> pendingItems = Enumerable.Empty<ThemeSet>();

    private IEnumerable<ThemeSet> historyItems = Enumerable.Empty<ThemeSet>();

    public ThemeSet GetCurrentItem() {
        return currentItem;
    }

    internal void SetCurrentItem(ThemeSet item) {
        currentItem = item;
    }

    public IEnumerable<ThemeSet> GetPendingItems() {
        return pendingItems;
    }

    /// <summary>
    /// Stores the caller's reference without copying it, so a deferred query passed here runs again
    /// on each enumeration.
    /// </summary>
    internal void SetPendingItems(IEnumerable<ThemeSet> items) {
        pendingItems = items;
    }

    public IEnumerable<ThemeSet> GetHistoryItems() {
        return historyItems;
    }

    /// <summary>
    /// Keeps the given reference as it is, so a null argument makes GetHistoryItems return null.
    /// </summary>
    internal void SetHistoryItems(IEnumerable<ThemeSet> items) {
        historyItems = items;
    }
}
