/*
 * Declares one query returning product ids as Guids; AssortmentService implements it.
 */
using System;
using System.Collections.Generic;

namespace Plugin.SailPlay.App.Services
{
    /// <summary>
    /// Номенклатура ресторана терминала
    /// </summary>
    public interface IAssortmentService
    {
        IEnumerable<Guid> GetProductIdsByHostRestraunt();
    }
}
