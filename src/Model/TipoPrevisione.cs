/*
 * Lists three forecast kinds, Oggi, Domani and CinqueGiorni, numbered 0 to 2 in that order.
 */
namespace AllertaMeteo.Model
{
    public enum TipoPrevisione
    {
        Oggi,
        Domani,
        CinqueGiorni
    }
}
