// Stands in for the JsonHelper namespace that ships beside JSONObject. GlobalSaleItem and MNote import it and
// use nothing from it (JSONObject itself is global); a namespace exists for `using` only when it holds a type.
namespace JsonHelper
{
    public static class JsonHelperStandIn { }
}
