/*
 * A serializable pair of an item name ID and a quantity.
 */
using System;

[Serializable]
public class ELVONEXMyItemState
{
    public string NameID = string.Empty;
    public int Quantity = 0;
}
