namespace CodeContractor.Helpers;

public static class CodeEditorHelper
{
    /// <summary>
    /// Turns a default value written with single quotes ('text') into a C# expression ("text").
    /// </summary>
    public static string TranslateStringToExpression(string value)
    {
        return value.Replace('\'', '"');
    }
}
