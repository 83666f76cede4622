using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace GallaRio.App.Views;

/// <summary>
/// Code-behind for <see cref="MessageBannerView" />, the reusable closable notice.
/// </summary>
/// <remarks>
/// <para>
/// All of this is plain WPF surface area a view needs; there's no ViewModel logic here.
/// </para>
/// <para>
/// Any change to Text or ShowWhen clears a dismissal, so a banner the user has closed
/// comes back when there is something new to say.
/// </para>
/// </remarks>
public partial class MessageBannerView : UserControl
{
    /// <summary>Dependency property for Text.</summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(MessageBannerView),
        new FrameworkPropertyMetadata(null, OnConditionChanged));

    /// <summary>Dependency property for ShowWhen.</summary>
    public static readonly DependencyProperty ShowWhenProperty = DependencyProperty.Register(
        nameof(ShowWhen),
        typeof(bool?),
        typeof(MessageBannerView),
        new FrameworkPropertyMetadata(null, OnConditionChanged));

    /// <summary>Dependency property for Kind.</summary>
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind),
        typeof(MessageKind),
        typeof(MessageBannerView),
        new FrameworkPropertyMetadata(MessageKind.Plain));
    /// <summary>
    /// Set only by the close command, and cleared whenever Text or ShowWhen changes.
    /// </summary>
    private bool _isDismissed;

    /// <summary>Initialises a new instance of the <see cref="MessageBannerView" /> class.</summary>
    public MessageBannerView()
    {
        // Assigned before InitializeComponent because this property raises no change notice, so
        // the markup must find it already set.
        DismissCommand = new RelayCommand(Dismiss);
        InitializeComponent();
        // The change callback doesn't run for the null defaults, so visibility is worked out here;
        // with nothing set, the banner starts collapsed.
        UpdateVisibility();
    }

    /// <summary>The text the banner shows.</summary>
    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Whether the banner shows its message and offers closing it.
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    /// <description>Set it to <see langword="true" /> and the banner shows <see cref="Text" />.</description>
    /// </item>
    /// <item>
    /// <description>Set it to <see langword="false" /> and the banner is hidden.</description>
    /// </item>
    /// <item>
    /// <description>Leave it unset or <see langword="null" />, and the banner shows <see cref="Text" />
    /// if it is not <see langword="null" /> or empty.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public bool? ShowWhen
    {
        get => (bool?)GetValue(ShowWhenProperty);
        set => SetValue(ShowWhenProperty, value);
    }

    /// <summary>The icon and colours for the notice.</summary>
    public MessageKind Kind
    {
        get => (MessageKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    /// <summary>Closes the notice until the condition changes again.</summary>
    public ICommand DismissCommand { get; }

    /// <summary>
    /// Registered only for Text and ShowWhen, so a Kind change leaves a closed banner closed.
    /// </summary>
    private static void OnConditionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var self = (MessageBannerView)d;
        // WPF calls this only when the value really changes, so setting the same text again
        // doesn't reopen the banner.
        self._isDismissed = false;
        self.UpdateVisibility();
    }

    private void Dismiss()
    {
        _isDismissed = true;
        UpdateVisibility();
    }

    /// <summary>
    /// Collapsed rather than Hidden, so a closed banner takes no layout space.
    /// </summary>
    private void UpdateVisibility()
        => Visibility = !_isDismissed && HasSomethingToSay ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// ShowWhen true shows even empty text, false hides any text, and null shows only non-empty
    /// Text.
    /// </summary>
    private bool HasSomethingToSay => ShowWhen ?? !string.IsNullOrEmpty(Text);
}
