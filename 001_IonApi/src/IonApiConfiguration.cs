/*
 * Declares callback shapes and a configuration contract. Two handlers receive a URI together with
 * the HTTP text that was sent or received, and five parameter-operation delegates receive only a
 * call status. IIonApiConfiguration reads and writes values by name, lists the component names
 * that pass a predicate, gives an attribute's possible values and registers attributes.
 */
using System;
using System.Collections.Generic;

namespace IonApi
{
    public delegate void RequestSentHandler(string URI, string HTTPSent);

    public delegate void ResponseReceivedHandler(string URI, string HTTPReceived);

    public delegate void ReloadParamsResultDelegate( IonApiCallStatus callStatus );

    public delegate void ParamListResultDelegate( IonApiCallStatus callStatus );

    public delegate void SaveParamsResultDelegate( IonApiCallStatus callStatus );

    public delegate void SetParamsResultDelegate( IonApiCallStatus callStatus );

    public delegate void ResetParamsResultDelegate( IonApiCallStatus callStatus );

    public interface IIonApiConfiguration
    {
        string this[string name]{get;set;}

        List<string> GetComponentNames( Func<string, bool> componentNamePredicate );

        List<string> AttributePossibleValues( string name );

        void RegisterAttribute( string name, string componentName, string value );
    }
}
