/*
 * A content control holding four side flags that BubblePopup sets to mark which edge faces the
 * popup's target. The flags are plain fields behind properties that raise PropertyChanged through
 * INotifyPropertyChanged rather than dependency properties, so bindings learn of changes only
 * through that event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SolsaTec.Badge.UICore.Controls;

public class BubblePopupPanel : ContentControl, INotifyPropertyChanged
{
    private bool _isVisibleLeft;
    private bool _isVisibleRight;
    private bool _isVisibleTop;
    private bool _isVisibleBottom;

    static BubblePopupPanel()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BubblePopupPanel),
            new FrameworkPropertyMetadata(typeof(BubblePopupPanel)));
    }

    public BubblePopupPanel()
    {
    }

    public bool IsVisibleLeft
    {
        get => _isVisibleLeft;
        set => SetProperty(ref _isVisibleLeft, value);
    }

    public bool IsVisibleRight
    {
        get => _isVisibleRight;
        set => SetProperty(ref _isVisibleRight, value);
    }

    public bool IsVisibleTop
    {
        get => _isVisibleTop;
        set => SetProperty(ref _isVisibleTop, value);
    }

    public bool IsVisibleBottom
    {
        get => _isVisibleBottom;
        set => SetProperty(ref _isVisibleBottom, value);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores the value and raises PropertyChanged only when it differs, returning whether it
    /// changed. The caller's member name, such as IsVisibleLeft, fills propertyName, and setting a
    /// flag to its current value raises nothing.
    /// </summary>
    protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value)) return false;

        storage = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
