/*
 * Wraps a key and a sequence as an IGrouping and rejects a null sequence at construction. Each
 * enumeration is passed straight to the wrapped sequence, so it is never buffered.
 */
namespace SytaRia.Model;

public class Grouping<TKey, TElement>(TKey key, IEnumerable<TElement> elements) : IGrouping<TKey, TElement>
{
    private readonly TKey m_key = key;
    private readonly IEnumerable<TElement> m_elements = elements ?? throw new ArgumentNullException(nameof(elements));

    public TKey Key => m_key;

    public IEnumerator<TElement> GetEnumerator()
    {
        return m_elements.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
