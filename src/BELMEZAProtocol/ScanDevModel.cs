/*
 * Holds a mutable name and uuid pair, both set by the constructor and exposed through plain
 * properties.
 */
namespace TELTAFEN.BELMEZAProtocol;

public class ScanDevModel
{
    private string name = "BELMEZA";
    private string uuid = "0000-000000";

    public ScanDevModel(string name,string uuid)
    {
        this.name = name;
        this.uuid = uuid;
    }
    
    
    public  string Name {get => name; set=>name= value;}
    
    public string Uuid {get => uuid; set=>uuid = value;}
}
