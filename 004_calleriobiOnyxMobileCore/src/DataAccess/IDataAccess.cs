using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace callerio.biOnyx.Mobile.Core.DataAccess
{
    /// <summary>
    /// Endpoint-based HTTP access. Variants differ by whether they send a body and whether they
    /// return a deserialized result. The body variants documented below throw
    /// NullReferenceException on null data.
    /// </summary>
    public interface IDataAccess
    {
        /// <summary>
        /// Gets the Async
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="endpoint">The endpoint.</param>
        /// <returns>Task containing the specific type</returns>
        Task<T> GetAsync<T>(string endpoint);
        
        /// <summary>
        /// Gets the Async
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="endpoint">The endpoint.</param>
        /// <returns>Task containing the specific type</returns>
        Task<T> GetAsync<T>(string endpoint, IEnumerable<KeyValuePair<string, string>> queryParams);


        /// <summary>
        /// Gets the Async
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <returns>Task containing the specific type</returns>
        Task<string> GetStringAsync(string endpoint);

        /// <summary>
        /// Gets the Async as Stream
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <returns>A stream of the bytes</returns>
        Task<Stream> GetStreamAsync(string endpoint);

        /// <summary>
        /// Put without a body.
        /// </summary>
        Task PutAsync(string endpoint);

        /// <summary>
        /// Puts the Async, throws a NullReferenceException if data is null
        /// </summary>
        /// <typeparam name="T">The input type.</typeparam>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="data">The data.</param>
        /// <returns>Task</returns>
        Task PutAsync<T>(string endpoint, T data);

        /// <summary>
        /// Put without a body that returns a deserialized T.
        /// </summary>
        Task<T> PutWithResultAsync<T>(string endpoint);

        Task<TResult> PutWithResultAsync<TResult, TBody>(string endpoint, TBody data);

        /// <summary>
        /// Post without a body.
        /// </summary>
        Task PostAsync(string endpoint);
        /// <summary>
        /// Posts the Async, throws a NullReferenceException if data is null
        /// </summary>
        /// <typeparam name="T">The input type.</typeparam>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="data">The data.</param>
        /// <returns>Task</returns>
        Task PostAsync<T>(string endpoint, T data);

        /// <summary>
        /// Posts the Async, throws a NullReferenceException if data is null
        /// </summary>
        /// <typeparam name="TResult">The return type.</typeparam>
        /// <typeparam name="TBody">The input type.</typeparam>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="data">The data.</param>
        /// <returns>Task containing TResult instance</returns>
        Task<TResult> PostWithResultAsync<TResult, TBody>(string endpoint, TBody data);

        /// <summary>
        /// Posts the stream as a form file under fileParamName, "file" by default, with the given
        /// content type.
        /// </summary>
        Task PostFormFileAsync(string endpoint, Stream data, string contentType, string fileParamName = "file");


        /// <summary>
        /// Posts the Async, throws a NullReferenceException if data is null
        /// </summary>
        /// <typeparam name="T">The input type.</typeparam>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="data">The data.</param>
        /// <returns>Task with result as string</returns>
        Task<string> PostWithResultAsync<T>(string endpoint, T data);

        /// <summary>
        /// Patches the Async, throws a NullReferenceException if data is null
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="data">The data.</param>
        /// <returns>Task</returns>
        Task PatchAsync<T>(string endpoint, T data);

        /// <summary>
        /// Patch that returns a deserialized TResult.
        /// </summary>
        Task<TResult> PatchWithResultAsync<TResult, TBody>(string endpoint, TBody data);

        Task DeleteAsync(string endpoint);

        /// <summary>
        /// Delete that sends a body.
        /// </summary>
        Task DeleteAsync<T>(string endpoint, T data);

        Task<T> DeleteWithResultAsync<T>(string endpoint);

        /// <summary>
        /// Turns an endpoint into an absolute Uri. The second overload combines an explicit server
        /// endpoint with a path.
        /// </summary>
        Uri GenerateAbsoluteUri(string endpoint);

        Uri GenerateAbsoluteUri(Uri serverEndpoint, string path);
    }
}
