namespace libPCSC.pcscWrapper
{
    /// <summary>
    /// microSD transport for V3 cards. It exchanges commands through the card's files exactly as
    /// the V1 transport does, with the V3 configuration.
    /// </summary>
    public class pcscWrapperuSDv3 : pcscWrapperuSD
    {
        public bool bCardV3Present;

        public pcscWrapperuSDv3()
            : base(new microSdConfiguration("V3"))
        {
        }

        public pcscWrapperuSDv3(microSdConfiguration tc)
            : base(tc)
        {
        }

        public new void Init(microSdConfiguration tc)
        {
            base.Init(tc);
            bCardV3Present = bCardV1Present;
        }

        /// <summary>
        /// Lets go of the card: a pending watchReaders returns and the card counts as absent.
        /// </summary>
        public void DeInit()
        {
            bCardV3Present = false;
            ReleaseContext(EstablishContext());
        }
    }
}
