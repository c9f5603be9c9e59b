/*
 * POST arguments add the model that is serialized to JSON for the request body.
 */
namespace Component.Http.Services.HttpManager
{
    public sealed class PostModelArgs<TModel> : BaseModelArgs<TModel>
    {
        public TModel Model { get; set; }
    }
}
