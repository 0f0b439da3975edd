/*
 * Lays out a condition list: resource costs through the base grid, then one box per animal-stat
 * condition and one box per allowed movement state. InitFromConditions starts from Clear, so
 * calling it again replaces everything. UpdateConditions refreshes cost colors and then each box
 * against the current world.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConditionGrid : ResourceGrid
{
    public AnimalStateConditionBox AnimalStateBox;
    public AnimalMovementStateBox AnimalMovementBox;

    private List<AnimalStateConditionBox> _animalStats;
    private List<AnimalMovementStateBox> _animalMovements;

    public void InitFromConditions(World world, ResourceAmount[] resources, AnimalStatCondition[] stateConditions, AnimalMovementState[] allowedStates)
    {
        // Clear runs first so repeated initialisation does not stack boxes from earlier calls.
        Clear();

        if (resources != null && resources.Length > 0)
        {
            // Null or empty arrays skip their section entirely.
            InitFromCost(world, resources);
        }

        if (stateConditions != null && stateConditions.Length > 0)
        {
            // The box lists are created on first use, and Clear and UpdateConditions skip them
            // while they are still null.
            if (_animalStats == null)
                _animalStats = new List<AnimalStateConditionBox>();

            foreach(var stateCondition in stateConditions)
            {
                AnimalStateConditionBox caseBox = Instantiate(AnimalStateBox, transform);
                caseBox.InitFromAnimalStateCondition(world, stateCondition);
                _animalStats.Add(caseBox);
            }
        }

        if (allowedStates != null && allowedStates.Length > 0)
        {
            if (_animalMovements == null)
                _animalMovements = new List<AnimalMovementStateBox>();

            foreach (var state in allowedStates)
            {
                AnimalMovementStateBox stateBox = Instantiate(AnimalMovementBox, transform);
                // Each movement box receives the full allowed list, so all of them test the same
                // condition and show or hide together.
                stateBox.InitFromMovementCondition(world, allowedStates, state);
                _animalMovements.Add(stateBox);
            }
        }
    }

    protected override void Clear()
    {
        // The base call clears the resource part, and the lines below destroy the condition boxes
        // this grid created.
        base.Clear();

        if(_animalStats != null)
        {
            foreach(var animalStat in _animalStats)
            {
                Destroy(animalStat.gameObject);
            }
            _animalStats.Clear();
        }

        if(_animalMovements != null)
        {
            foreach(var movement in _animalMovements)
            {
                Destroy(movement.gameObject);
            }
            _animalMovements.Clear();
        }
    }

    public void UpdateConditions(World world, ResourceAggregator currentValues)
    {
        // Resource entries are compared against the aggregated values passed in.
        UpdateUiFromCostComparison(currentValues);

        if (_animalStats != null)
        {
            foreach (var animalStat in _animalStats)
            {
                animalStat.UpdateCondition(world);
            }
        }

        if(_animalMovements != null)
        {
            foreach(var movement in _animalMovements)
            {
                movement.UpdateCondition(world);
            }
        }
    }
}
