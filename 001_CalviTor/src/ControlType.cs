/// <summary>
/// Eight control kinds, numbered 0 to 7 in declaration order.
/// </summary>
public enum ControlType
{
    DropDown,
    SingleToggle,
    ToggleGroup,
    InputField,
    SingleLineButton,
    SingleLineLabel,
    HintText,
    CustomPrefab
}
