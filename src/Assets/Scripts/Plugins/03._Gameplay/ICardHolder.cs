/*
 * Declares a card-swapping method whose default body does nothing, so implementers need not
 * override it.
 */
using DisplayScripts;

public interface ICardHolder
{
    public void ReplaceCard(AbstractCardDisplayer oldCard, AbstractCardDisplayer newCard){}
}
