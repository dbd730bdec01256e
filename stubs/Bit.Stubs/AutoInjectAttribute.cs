// Stand-in for the AutoInject source generator's attribute: it marks a field that is filled from
// the scope's services (by the client core's component base, or through a constructor).
[AttributeUsage(AttributeTargets.Field)]
public sealed class AutoInjectAttribute : Attribute;
