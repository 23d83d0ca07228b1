/*
 * Returns the ids of the active products reported by the injected operation service.
 * GetAllProducts is called at once, but the filter and projection run lazily each time the result
 * is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;

namespace Plugin.SailPlay.App.Services
{
    /// <summary>
    /// Номенклатура ресторана терминала: активные блюда iiko
    /// </summary>
    public class AssortmentService : IAssortmentService
    {
        private readonly IOperationService _operationService;

        public AssortmentService(IOperationService operationService)
        {
            _operationService = operationService;
        }

        public IEnumerable<Guid> GetProductIdsByHostRestraunt()
            => _operationService.GetAllProducts().Where(product => product.IsActive).Select(product => product.Id);
    }
}
