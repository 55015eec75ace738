// Stand-in for Photon PUN's observed-view serialization: the interface, the stream of values and the message info.
using System.Collections.Generic;

namespace Photon.Pun
{
    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>The values one view sends its copies each serialization: written in order, read back in order.</summary>
    public class PhotonStream
    {
        private readonly Queue<object> _values = new Queue<object>();

        public PhotonStream(bool write)
        {
            IsWriting = write;
        }

        public bool IsWriting { get; set; }

        public bool IsReading => !IsWriting;

        public void SendNext(object value) => _values.Enqueue(value);

        public object ReceiveNext() => _values.Dequeue();
    }

    public struct PhotonMessageInfo
    {
    }
}
