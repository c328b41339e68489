namespace LANDETRO.DorneNix.Archiving.Migration.Core
{
    using System;

    /// <summary>The migration exception.</summary>
    public class MigrationException : Exception
    {
        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="MigrationException"/> class.</summary>
        public MigrationException()
        {
        }

        /// <summary>The migration exception.</summary>
        /// <param name="error">The error.</param>
        /// <param name="internalex">The internalex.</param>
        public MigrationException(MigrationErrors error, Exception internalex)
            : base(string.Empty, internalex)
        {
            // The message is empty here, so ErrorCode and the inner exception carry all the
            // detail.
            this.ErrorCode = error;
        }

        /// <summary>The migration exception.</summary>
        /// <param name="error">The error.</param>
        public MigrationException(MigrationErrors error)
        {
            // With no message the base Exception supplies its default text; ErrorCode holds the
            // cause.
            this.ErrorCode = error;
        }

        /// <summary>Initializes a new instance of the <see cref="MigrationException"/> class.</summary>
        /// <param name="message">The message.</param>
        /// <param name="error">The error.</param>
        public MigrationException(string message, MigrationErrors error)
            : base(message)
        {
            this.ErrorCode = error;
        }

        /// <summary>Initializes a new instance of the <see cref="MigrationException"/> class.</summary>
        /// <param name="message">The message.</param>
        /// <param name="e">The e.</param>
        /// <param name="error">The error.</param>
        public MigrationException(string message, Exception e, MigrationErrors error)
            : base(message, e)
        {
            this.ErrorCode = error;
        }

        #endregion

        #region Public Properties

        /// <summary>Gets Error.</summary>
        public MigrationErrors ErrorCode { get; private set; }

        #endregion
    }
}
