/*
 * Declares the CMDValue class, which has no members and no behavior.
 */
namespace TELTAFEN.BELMEZAProtocol;

public class CMDValue
{
    
}
