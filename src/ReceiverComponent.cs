/*
 * Passes a message's value to each script on its own GameObject that implements
 * IMessageReceivable. This happens only when the message's token equals the token set by
 * InitReceiver.
 */
using UnityEngine;

namespace EllaLor
{
    public class ReceiverComponent : MonoBehaviour
    {
        public string token;

        public void InitReceiver(string token)
        {
            this.token = token;
        }

        public void ReceiveMessage(MessageSet messageSet)
        {
            // string.Equals makes an ordinal, case-sensitive match. A null token here throws,
            // while a null message token simply fails to match.
            if (token.Equals(messageSet.token))
            {
                MonoBehaviour[] scs = gameObject.GetComponents<MonoBehaviour>();
                foreach (MonoBehaviour sc in scs)
                {
                    if (sc is IMessageReceivable)
                    {
                        IMessageReceivable styleScript = (IMessageReceivable)sc;
                        styleScript.ReceiveMessage(messageSet.value);
                    }
                }
            }
        }
    }
}
