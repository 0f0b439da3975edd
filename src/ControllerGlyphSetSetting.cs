/*
 * Builds and holds a lookup table from controller element IDs to glyph sprites.
 * CreateEmptyGlyphSet reads the first connected joystick through Rewired and adds one placeholder
 * entry per element. Entries come from a controller template matching GUID when one exists, and
 * otherwise from the joystick's own buttons, hats and axes. Each entry starts with MissingSprite
 * as its glyph, and the table is then sorted by element ID.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ControlerGlyphSetSetting : ScriptableObjectGUID
{
    public string Name;
    public string GUID;
    public TMP_SpriteAsset EmojiAtlas;
    public SpriteData MissingSprite;
    public List<ElementGlyph> LookUpTable;

    public void CleanList()
    {
        // Assumes LookUpTable is not null. CreateEmptyGlyphSet appends to whatever the table
        // already holds, so clearing first keeps entries from repeating.
        LookUpTable.Clear();
    }

    public void CreateEmptyGlyphSet()
    {
        // With no joystick connected, the table is left untouched.
        if (ReInput.controllers.joystickCount == 0) return;
        if (LookUpTable == null)
        {
            LookUpTable = new List<ElementGlyph>();
        }

        // Only the first joystick is read, whatever its type.
        var controller = ReInput.controllers.Joysticks[0];

        if(!string.IsNullOrEmpty(GUID))
        {
            IControllerTemplate template = controller.Templates.FirstOrDefault(t => t.typeGuid.ToString() == GUID);
            if (template != null)
            {
                FillInTemplateElements(template);
                return;
            }
        }

        FillUpControllerElements(controller);
    }

    private void FillInTemplateElements(IControllerTemplate template)
    {
        foreach (var templateElement in template.elements)
        {
            LookUpTable.Add(new ElementGlyph
            {
                Name = templateElement.descriptiveName,
                ElementIdentifierID = templateElement.id,
                IsAxis = templateElement.source != null ? templateElement.source.type == ControllerTemplateElementSourceType.Axis : false,
                Glyph = MissingSprite
            });
        }
        // Sorting covers the whole list, including entries that were already present. A template
        // element with no source is not marked as an axis.
        LookUpTable = LookUpTable.OrderBy(e => e.ElementIdentifierID).ToList();
    }

    private void FillUpControllerElements(Joystick joystick) 
    {
        // Without a matching template, GUID and Name are overwritten with the joystick's own
        // hardware type GUID and name.
        GUID = joystick.hardwareTypeGuid.ToString();
        Name = joystick.name;
        
        foreach (var button in joystick.Buttons)
        {
            LookUpTable.Add(new ElementGlyph
            {
                Name = button.elementIdentifier.name,
                ElementIdentifierID = button.elementIdentifier.id,
                Glyph = MissingSprite
            });
        }

        foreach (var hat in joystick.Hats)
        {
            LookUpTable.Add(new ElementGlyph
            {
                Name = hat.elementIdentifier.name,
                ElementIdentifierID = hat.elementIdentifier.id,
                Glyph = MissingSprite
            });
        }

        foreach (var axis in joystick.Axes)
        {
            LookUpTable.Add(new ElementGlyph
            {
                Name = axis.elementIdentifier.name,
                ElementIdentifierID = axis.elementIdentifier.id,
                IsAxis = true,
                Glyph = MissingSprite
            });
        }

        LookUpTable = LookUpTable.OrderBy(e => e.ElementIdentifierID).ToList();
    }
}

[Serializable]
public class ElementGlyph
{
    public string Name;
    public SpriteData Glyph;
    public int ElementIdentifierID;
    public bool IsAxis;
    public string AtlasEmojiName;
}
