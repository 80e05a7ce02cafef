/*
 * Serializable request payload carrying one message string, created empty or with given text.
 */
using System;
using UnityEngine;

namespace EllaLor
{
    [Serializable]
    public class CreateMessageRequest
    {
        public string message;

        public CreateMessageRequest() { }

        public CreateMessageRequest(string message)
        {
            this.message = message;
        }
    }

}
