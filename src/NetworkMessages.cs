/*
 * Defines UNET messages that carry a sender id with a race time, a speed or truck bytes. It also
 * defines a NetworkBehaviour that syncs no state and a behaviour whose client RPCs have empty
 * bodies. Each message writes its fields in the same order it reads them, so Serialize and
 * Deserialize must change together.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EmptyNetworkScript : NetworkBehaviour
{ 
	public override bool OnSerialize (NetworkWriter writer, bool forceAll)
	{
		// Returning false reports that nothing was written, so no state is sent for this object.
		return false;
	}
	public override void OnDeserialize (NetworkReader reader, bool initialState)
	{

	}
}

public class EndMessage : MessageBase
{
    public int Sender;
    public float Time = 0;

    public override void Deserialize(NetworkReader reader)
    {
        // Sender goes over the wire as a packed unsigned value and is cast back to int here.
        Sender = (int)reader.ReadPackedUInt32();
        Time = reader.ReadSingle();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)Sender);
        writer.Write(Time);
    }
}

public class NetworkCommunication : NetworkBehaviour
{

    [ClientRpc]
    public void RpcLoadScene()
    {
        
    }

    [ClientRpc]
    public void RpcReadyToPlay()
    {

    }


}

public class SpeedChangeMessage : MessageBase
{
    public int Sender;
    public float Speed = 0;
    public override void Deserialize(NetworkReader reader)
    {
        Sender = (int)reader.ReadPackedUInt32();
        Speed = reader.ReadSingle();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)Sender);
        writer.Write(Speed);
    }
}

public class StartMessage : MessageBase
{
    public int Sender;
    public byte[] PlayerTruck;

    public override void Deserialize(NetworkReader reader)
    {
        Sender = (int)reader.ReadPackedUInt32();
        PlayerTruck = reader.ReadBytesAndSize();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)Sender);
        // WriteBytesFull writes a length before the bytes, which is what ReadBytesAndSize expects
        // on the reading side.
        writer.WriteBytesFull(PlayerTruck);
    }
}
