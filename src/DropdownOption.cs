/// <summary>
/// One dropdown entry: the text shown and the id it selects.
/// </summary>
public class DropdownOption
{
    public string Text;
    public int Id;

    public DropdownOption(string text, int id)
    {
        Text = text;
        Id = id;
    }
}
