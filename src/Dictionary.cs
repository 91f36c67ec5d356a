/// <summary>
/// Empty generic type with one type parameter and no members.
/// </summary>
internal class Dictionary<T>
{
    public Dictionary()
    {
    }
}
