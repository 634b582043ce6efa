/*
 * Groups accessory parts under one accessory type; the constructor starts the list empty, so
 * adding parts never needs a null check.
 */
using System;
using System.Collections.Generic;
using FendeVio.Models.SimpleTypes.Entities;

namespace FendeVio.Models;

public class AccessoryList
{
    public AccessoryList()
    {
        this.AccessoryParts = new List<AccessoryPart>();
    }
    public AccessoryType Type { get; set; }

    public List<AccessoryPart> AccessoryParts { get; set; }
}
