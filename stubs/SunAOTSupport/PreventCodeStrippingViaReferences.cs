// Stand-in for SunAOTSupport's code-stripping guard (the AOT support is absent): nothing is stripped here, so Nop does nothing.
namespace SunAOTSupport
{
    public static class PreventCodeStrippingViaReferences
    {
        /// <summary>Referenced so an AOT build keeps serializer types; does nothing.</summary>
        public static void Nop()
        {
        }
    }
}
