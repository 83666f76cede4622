using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using GallaRio.Core.Devices;

namespace GallaRio.App.ViewModels;

/// <summary>
/// One spot color row in the editor's device profile pane. Local editing state is kept separate
/// from <see cref="SpotDefinition"/> and converted back through <see cref="ToDefinition"/>.
/// </summary>
public sealed partial class SpotViewModel : ObservableObject
{
    /// <summary>
    /// Bounds for both percent options; the setter and the effective values clamp to this range.
    /// </summary>
    public const int MinPercent = 0;

    public const int MaxPercent = 100;

    [ObservableProperty]
    private int _fuzziness = SpotDefinition.DefaultFuzziness;

    /// <summary>
    /// Each new row gets its own id; the definition constructor replaces it with the stored one.
    /// </summary>
    [ObservableProperty]
    private Guid _id = Guid.NewGuid();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsModifyValueEnabled), nameof(UnderWhiteOverrideExplanation))]
    private SpotModification _modification;

    /// <summary>
    /// Refreshes the explanation because its Contract line appears only while the width is above
    /// zero.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UnderWhiteOverrideExplanation))]
    private int _modifyValuePx;

    [ObservableProperty]
    private string _name = "Spot";

    public SpotViewModel()
    {
    }

    public SpotViewModel(SpotDefinition spot)
    {
        Id = spot.Id;
        Name = spot.Name;
        Enabled = spot.Enabled;
        Output = spot.Output;
        Modification = spot.Modification;
        ModifyValuePx = spot.ModifyValuePx;
        // These assignments run through the clamping setter, so a stored 150 loads as 100.
        UnderWhitePercent = spot.UnderWhitePercent;
        UnderColorPercent = spot.UnderColorPercent;
        Fuzziness = spot.Fuzziness;
    }

    [ObservableProperty]
    private bool _enabled = true;

    [ObservableProperty]
    private bool _output = true;

    private int _underWhitePercent = SpotDefinition.DefaultUnderWhitePercent;

    private int _underColorPercent = SpotDefinition.DefaultUnderColorPercent;

    /// <summary>
    /// Editable under-white option. Values are clamped to the 0..100 range; the edge
    /// modification fields are independent of this property.
    /// </summary>
    public int UnderWhitePercent
    {
        get => _underWhitePercent;
        set => SetPercent(ref _underWhitePercent, value);
    }

    /// <summary>
    /// Editable under-color option. The shared setter also notifies <see cref="IsUnderWhiteOverridden"/>,
    /// because changing either edit can change which under-white value actually applies.
    /// </summary>
    public int UnderColorPercent
    {
        get => _underColorPercent;
        set => SetPercent(ref _underColorPercent, value);
    }

    private void SetPercent(ref int field, int value, [CallerMemberName] string? propertyName = null)
    {
        int clamped = Math.Clamp(value, MinPercent, MaxPercent);
        if (SetProperty(ref field, clamped, propertyName))
        {
            // The effective value is derived, so changing either option can change the override
            // indication.
            OnPropertyChanged(nameof(IsUnderWhiteOverridden));
            OnPropertyChanged(nameof(UnderWhiteOverrideExplanation));
            return;
        }

        // The field already held the clamped value, so SetProperty raised nothing; notifying
        // anyway makes a bound editor showing 150 snap back to 100.
        if (clamped != value)
        {
            OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// The modify width is editable only while an edge modification is selected.
    /// </summary>
    public bool IsModifyValueEnabled => Modification != SpotModification.None;

    /// <summary>
    /// True when under-colour exceeds the under-white percentage.
    /// </summary>
    public bool IsUnderWhiteOverridden => EffectiveUnderWhite < EffectiveUnderColour;

    /// <summary>
    /// User-facing reason shown when an under colour over-rides a stored under white value. It stays
    /// empty until that precedence applies so ordinary rows do not carry explanatory noise.
    /// </summary>
    public string UnderWhiteOverrideExplanation
    {
        get
        {
            // Strict comparison: white 40 with colour 40 is not overridden; white 30 with colour
            // 40 is, and the text reads 40% instead of 30%.
            if (!IsUnderWhiteOverridden)
            {
                return string.Empty;
            }

            // Contract keeps the under-white value on the edge it removes.
            bool hasContractException = Modification == SpotModification.Contract && ModifyValuePx > 0;
            // Contract at 0 px removes no edge, so the third line is left out.
            string[] lines = hasContractException
                ? [
                    $"White areas will print at {EffectiveUnderColour}%, not {EffectiveUnderWhite}%.",
                    "Under colour is higher, and the higher value wins.",
                    $"Only the edge removed by Contract keeps {EffectiveUnderWhite}%."]
                : [
                    $"White areas will print at {EffectiveUnderColour}%, not {EffectiveUnderWhite}%.",
                    "Under colour is higher, and the higher value wins."];
            return string.Join(Environment.NewLine, lines);
        }
    }

    /// <summary>
    /// Reads clamp again, so the explanation only ever shows numbers from 0 to 100.
    /// </summary>
    private int EffectiveUnderWhite => Math.Clamp(UnderWhitePercent, MinPercent, MaxPercent);

    private int EffectiveUnderColour => Math.Clamp(UnderColorPercent, MinPercent, MaxPercent);

    /// <summary>
    /// Mirrors <see cref="SpotDefinition.IsProduced"/>.
    /// </summary>
    public bool IsProduced => ToDefinition().IsProduced;

    /// <summary>
    /// Convert the editable row back to the core model.
    /// </summary>
    public SpotDefinition ToDefinition() => new(
        Id,
        Name,
        Enabled,
        Output,
        Modification,
        ModifyValuePx,
        UnderWhitePercent,
        UnderColorPercent,
        Fuzziness);
}
