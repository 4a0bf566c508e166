/*
 * Stand-in for the ModdingUtils mod: its card removal takes the card at that index out of the
 * player's hand. The mod's other work on a removal (stats, visuals, the other clients) is the game's,
 * which does not run here.
 */
namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static readonly Cards instance = new Cards();

        public void RemoveCardFromPlayer(Player player, int idx)
        {
            player.data.currentCards.RemoveAt(idx);
        }
    }
}
