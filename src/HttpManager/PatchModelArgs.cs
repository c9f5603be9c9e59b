/*
 * PATCH arguments add the model that is serialized as the request body.
 */
namespace Component.Http.Services.HttpManager
{
    public sealed class PatchModelArgs<TModel> : BaseModelArgs<TModel>
    {
        public TModel Model { get; set; }
    }
}
