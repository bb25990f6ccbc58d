namespace RiseOfAges.Server
{
    /// <summary>
    /// What checking a recorded authority session found: the status, and for a desync the first
    /// checkpoint tick whose hash differs with the expected and the replayed hash.
    /// </summary>
    public sealed class AuthorityVerificationResult
    {
        public AuthorityVerificationResult(AuthorityVerificationStatus status, int tick, uint expectedHash, uint actualHash)
        {
            Status = status;
            Tick = tick;
            ExpectedHash = expectedHash;
            ActualHash = actualHash;
        }

        public AuthorityVerificationStatus Status { get; }

        public int Tick { get; }

        public uint ExpectedHash { get; }

        public uint ActualHash { get; }

        public bool IsVerified
        {
            get { return Status == AuthorityVerificationStatus.Verified; }
        }

        /// <summary>
        /// The client's main menu shows this text when the session does not verify.
        /// </summary>
        public override string ToString()
        {
            switch (Status)
            {
                case AuthorityVerificationStatus.Verified:
                    return $"Сессия подтверждена: тик {Tick}, хеш {ExpectedHash:X8} совпал.";
                case AuthorityVerificationStatus.Desync:
                    return $"Рассинхрон на тике {Tick}: ожидался хеш {ExpectedHash:X8}, реплей дал {ActualHash:X8}.";
                default:
                    return "Журнал сессии повреждён: файл обрезан или не читается, реплей невозможен.";
            }
        }
    }
}
