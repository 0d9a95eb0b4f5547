/// <summary>
/// A LocalizeCustomDropdown whose options are set on the dropdown itself (in the scene) rather than
/// by code: it fills the dropdown with them when it starts.
/// </summary>
public class LocalizeDropdown : LocalizeCustomDropdown
{
    private void Start()
    {
        FillList(dropdownOptions);
    }
}
