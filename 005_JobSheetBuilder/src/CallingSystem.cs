/*
 * Names the four calling systems, Enterprise or Lite, each mobile or server.
 */
namespace JobSheetBuilder
{
    public enum CallingSystem
    {
        EnterpriseMobile,
        EnterpriseServer,
        LiteMobile,
        LiteServer
    }
}
