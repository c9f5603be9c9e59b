/*
 * Declares the four request operations, one per HTTP verb, each taking a verb-specific args object
 * with URL, headers and timeout and returning a verb-specific result.
 */
using System.Threading.Tasks;
using Component.Http.Services.HttpManager;

namespace Component.Http.Services.Contracts
{
    public interface IHttpManager
    {
        Task<GetModelResult<TModel>> GetModelAsync<TModel>(GetModelArgs<TModel> args);

        Task<PatchModelResult> PatchModelAsync<TModel>(PatchModelArgs<TModel> args);

        Task<PostModelResult> PostModelAsync<TModel>(PostModelArgs<TModel> args);

        Task<PutModelResult> PutModelAsync<TModel>(PutModelArgs<TModel> args);
    }
}
