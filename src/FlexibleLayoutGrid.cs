/*
 * Sets the GridLayoutGroup's constraint count every frame, in edit mode too, to the number of
 * active children minus NumberOfChildsToIgnore, capped at MaxColumn.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(GridLayoutGroup))]
public class FlexibleLayoutGrid : MonoBehaviour
{
    public int MaxColumn;

    public int NumberOfChildsToIgnore;

    private GridLayoutGroup _gridlayout;



    public void Start()
    {
        _gridlayout = GetComponent<GridLayoutGroup>();
    }

    // Update is called once per frame
    public void Update()
    {
        if (_gridlayout == null)
            return;

        var noOfChilds = 0;
        foreach (Transform child in transform)
            if (child.gameObject.activeInHierarchy)
                noOfChilds++;

        noOfChilds -= NumberOfChildsToIgnore;


        // For example, 5 active children with 1 ignored gives 4; with MaxColumn 3, 4 is not below
        // 3, so the count becomes 3.
        _gridlayout.constraintCount = noOfChilds < MaxColumn ? noOfChilds : MaxColumn;
    }
}
