/*
 * A shop tab whose name shows translated, or as the raw Name when the translation lookup returns
 * an empty string.
 */
using UnityEngine;

public class ELVONEXShopCategory : MonoBehaviour
{
    public string NameID = string.Empty;
    public string Name = string.Empty;

    [HideInInspector]
    public bool IsSomeFreshDelivery = false;

    public string GetCompiledName()
    {
        string locText = I2.Loc.ScriptLocalization.Get(Name);
        if (locText.Length <= 0)
        {
            return Name;
        }
        return locText;
    }
}
