/*
 * GET arguments carry no Model; the GET request is sent without a body.
 */
namespace Component.Http.Services.HttpManager
{
    public sealed class GetModelArgs<TModel> : BaseModelArgs<TModel> { }
}
