using System;
using System.Reactive.Subjects;
using Plugin.SailPlay.App.Models.Bravanex;

namespace Plugin.SailPlay.App.Interfaces
{
    /// <summary>
    /// Сервис для работы с клиентом BRAVANEX
    /// </summary>
    public interface IBravanexClientService : IDisposable
    {
        /// <summary>
        /// ISubject is both observer and observable, so order events are pushed and subscribed to
        /// through this one property.
        /// </summary>
        ISubject<RxOrderEvent> SendOrder { get; }
    }
}
