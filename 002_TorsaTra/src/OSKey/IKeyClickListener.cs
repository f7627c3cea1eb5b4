/*
 * Callback contract for objects told when a deck key is pressed.
 */
namespace OSKey
{
    public interface IKeyClickListener
    {
        void HandleKeyPressed(DeckKey key);
    }
}
