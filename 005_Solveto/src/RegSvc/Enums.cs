namespace Solveto.RegSvc {
	using System.Xml.Serialization;

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/Regist")]
	public enum Mode {
		None,
		Register,
		Demo,
		Update,
		RegisterExpireTrial,
		RentEveryTime,
	}

	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/Regist")]
	public enum StateValues {
		Undef,
		Busy,
		Registered,
		Expired,
		NoMatch,
		/// <summary>The same state as NoMatch (key does not match); only NoMatch travels on the wire.</summary>
		[XmlIgnore]
		NotMatch = NoMatch,
	}
}
