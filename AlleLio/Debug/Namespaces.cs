// AccountClient imports AlleLio.Debug, a namespace of the product's debugging helpers; nothing in
// it is used, so it is only declared here.
namespace AlleLio.Debug
{
}
