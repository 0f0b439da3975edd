/*
 * Exposes store UI references: title, price and owned Text fields per item, and an item prefab
 * with its canvas parent; Purchase, Start and ShowDLC have empty bodies.
 */
using Microsoft.Xbox.Services;
using UnityEngine;
using Microsoft.Xbox.Services.Marketplace;

public class SampleInGamePurchasableItem : MonoBehaviour
{
    public UnityEngine.UI.Text titleUIElement;
    public UnityEngine.UI.Text priceUIElement;
    public UnityEngine.UI.Text ownedUIElement;

    public void Purchase()
    {
    }
}

public class StoreSampleLogic : MonoBehaviour
{
    public GameObject inGamePurchasableItemPrefab;
    public Transform canvasTransform;

    void Start() { }

    public void ShowDLC()
    {
    }
}
