/*
 * Helpers that parse JSON into a typed object with Json.NET, and that add a disposable to a
 * CompositeDisposable and return it, so creating and registering fit one expression.
 */
using Newtonsoft.Json;
using System;
using System.Reactive.Disposables;

namespace UniversalCommunicatorPlugin.App.Extensions
{
    internal static class ObjectExtensions
    {
        public static T JsonToObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static T DisposeWith<T>(this T item, CompositeDisposable disposable) where T : IDisposable
        {
            disposable.Add(item);
            return item;
        }
    }
}
