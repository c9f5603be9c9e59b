/*
 * PUT arguments add the model that HttpManager serializes into the JSON request body.
 */
namespace Component.Http.Services.HttpManager
{
    public sealed class PutModelArgs<TModel> : BaseModelArgs<TModel>
    {
        public TModel Model { get; set; }
    }
}
