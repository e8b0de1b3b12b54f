using System.Text;

/// <summary>
/// Cleans a typed name before it is checked: only letters, digits and single spaces are kept, with
/// no space at either end.
/// </summary>
public static class StringValidation
{
    public static string ValidateString(string text)
    {
        if (text == null)
        {
            return string.Empty;
        }
        StringBuilder result = new StringBuilder();
        foreach (char c in text)
        {
            if (char.IsLetterOrDigit(c))
            {
                result.Append(c);
            }
            else if (char.IsWhiteSpace(c) && result.Length > 0 && result[result.Length - 1] != ' ')
            {
                result.Append(' ');
            }
        }
        return result.ToString().Trim();
    }
}
