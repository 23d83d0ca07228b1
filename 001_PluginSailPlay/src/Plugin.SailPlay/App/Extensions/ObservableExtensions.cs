/*
 * Filters an observable sequence of reference types so that null items are dropped and every other
 * item passes through.
 */
using System;
using System.Reactive.Linq;

namespace Plugin.SailPlay.App
{
    public static class ObservableExtensions
    {
        /// <summary>Пропускает пустые значения</summary>
        public static IObservable<T> WhereNotNull<T>(this IObservable<T> observable) where T : class
            => observable.Where(item => item != null);
    }
}
