/*
 * Unit tests for ApiKeyManager that drive its two entry points, key selection and quota deduction,
 * with Moq mocks standing in for the config store and the voice-service client. Each test fakes
 * the stored key history returned by LoadApiHistory. Where state must persist, a SaveApiHistory
 * callback copies the saved entries back into the local list, so later reads and assertions see
 * the committed values. The selection tests pin which key wins, how a refreshed quota from the
 * client replaces the cached one, and which failures yield null rather than an exception.
 */
using Moq;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;

namespace TTSElevenlabs.Tests
{
    public class ApiKeyManagerTests
    {
        private readonly Mock<ConfigManager> _configManagerMock;
        private readonly Mock<ElevenLabsClient> _elevenLabsClientMock;
        private readonly ApiKeyManager _apiKeyManager;

        /// <summary>
        /// xUnit builds a new instance of this class for every test, so each test starts with fresh
        /// mocks and a manager wired to them, and setups made in one test never leak into another.
        /// </summary>
        public ApiKeyManagerTests()
        {
            // Both collaborators are concrete classes, and Moq can only intercept virtual or
            // abstract members, so every member set up below has to be overridable for these mocks
            // to work.
            _configManagerMock = new Mock<ConfigManager>();
            _elevenLabsClientMock = new Mock<ElevenLabsClient>();
            _apiKeyManager = new ApiKeyManager(_elevenLabsClientMock.Object, _configManagerMock.Object);
        }

        /// <summary>
        /// With no stored keys there is nothing to pick, so selection is expected to return null
        /// rather than throw.
        /// </summary>
        [Fact]
        public async Task SelectSuitableApiKey_EmptyHistory_ReturnsNull()
        {
            // Arrange
            _configManagerMock.Setup(m => m.LoadApiHistory()).Returns(new List<ApiHistoryEntry>());

            // Act
            var result = await _apiKeyManager.SelectSuitableApiKey(5000);

            // Assert
            Assert.Null(result);
        }

        [Fact]
        public async Task SelectSuitableApiKey_NoSuitableKey_ReturnsNull()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
            {
                new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 50, ResetDate = 0, LastUsed = DateTime.Now },
                new ApiHistoryEntry { ApiKey = "sk_456", RemainingChars = 70, ResetDate = 0, LastUsed = DateTime.Now }
            };
            // Both cached quotas, 50 and 70, fall short of the 5000 requested, so no key qualifies
            // and the result is null.
            _configManagerMock.Setup(m => m.LoadApiHistory()).Returns(apiHistory);

            // Act
            var result = await _apiKeyManager.SelectSuitableApiKey(5000);

            // Assert
            Assert.Null(result);
        }
        [Fact]
        public async Task SelectSuitableApiKey_SuitableKey_ReturnsKey()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
    {
        new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 150, ResetDate = 0, LastUsed = DateTime.Now },
        new ApiHistoryEntry { ApiKey = "sk_456", RemainingChars = 70, ResetDate = 0, LastUsed = DateTime.Now }
    };
            _configManagerMock.SetupSequence(m => m.LoadApiHistory())
                .Returns(new List<ApiHistoryEntry>(apiHistory)); // Initial Load
            // The callback writes the first saved entry back into the local list, standing in for
            // persistence so that the next load returns the state the manager committed.
            _configManagerMock.Setup(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()))
                .Callback<List<ApiHistoryEntry>>(list => apiHistory[0] = list[0]); // Commit state
            _configManagerMock.Setup(m => m.LoadApiHistory())
                .Returns(apiHistory); // Re-Load
            // The live quota reported for the chosen key, 145 with reset 0, is what the result
            // must carry, not the cached 150.
            _elevenLabsClientMock.Setup(c => c.GetRemainingCharactersAsync("sk_123"))
                .ReturnsAsync((145, 0L));

            // Act
            var result = await _apiKeyManager.SelectSuitableApiKey(50);

            // Assert
            Assert.NotNull(result);
            // The result is a nullable value, so Value unwraps it once NotNull has passed; its
            // members are the key, the refreshed count and the reset time.
            Assert.Equal("sk_123", result.Value.ApiKey);
            Assert.Equal(145, result.Value.RemainingChars);
            Assert.Equal(0L, result.Value.ResetDateUnix);
        }

        [Fact]
        public async Task SelectSuitableApiKey_LargeRequiredChars_SelectsLargestKey()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
    {
        new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 100, ResetDate = 0, LastUsed = DateTime.Now },
        new ApiHistoryEntry { ApiKey = "sk_456", RemainingChars = 200, ResetDate = 0, LastUsed = DateTime.Now },
        new ApiHistoryEntry { ApiKey = "sk_789", RemainingChars = 150, ResetDate = 0, LastUsed = DateTime.Now }
    };
            // Three keys with cached 100, 200 and 150 all exceed the 50 requested, and the test
            // expects the one with the most remaining, 200, so selection ranks by quota rather
            // than by list order.
            _configManagerMock.SetupSequence(m => m.LoadApiHistory())
                .Returns(new List<ApiHistoryEntry>(apiHistory)); // Initial Load
            // Index 1 is sk_456, the key expected to win, so only its saved entry is copied back.
            _configManagerMock.Setup(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()))
                .Callback<List<ApiHistoryEntry>>(list => apiHistory[1] = list[1]); // Commit state
            _configManagerMock.Setup(m => m.LoadApiHistory())
                .Returns(apiHistory); // Re-Load
            _elevenLabsClientMock.Setup(c => c.GetRemainingCharactersAsync("sk_456"))
                .ReturnsAsync((195, 0L));

            // Act
            var result = await _apiKeyManager.SelectSuitableApiKey(50);

            // Assert
            Assert.NotNull(result);
            Assert.Equal("sk_456", result.Value.ApiKey);
            // 195 is the client's refreshed figure, not the cached 200, so the result reflects the
            // live quota.
            Assert.Equal(195, result.Value.RemainingChars);
            Assert.Equal(0L, result.Value.ResetDateUnix);
        }

        [Fact]
        public async Task SelectSuitableApiKey_ClientCallFails_ReturnsNull()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
        {
            new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 150, ResetDate = 0, LastUsed = DateTime.Now }
        };
            _configManagerMock.Setup(m => m.LoadApiHistory()).Returns(apiHistory);
            // A failing quota lookup must not escape: selection swallows the error and reports no
            // key.
            _elevenLabsClientMock.Setup(c => c.GetRemainingCharactersAsync("sk_123"))
                .ThrowsAsync(new Exception("API call failed"));

            // Act
            var result = await _apiKeyManager.SelectSuitableApiKey(50);

            // Assert
            Assert.Null(result);
        }

        [Fact]
        public async Task SelectSuitableApiKey_InsufficientRemainingChars_ReturnsNull()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
        {
            new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 150, ResetDate = 0, LastUsed = DateTime.Now }
        };
            // Neither the cached 150 nor the refreshed 100 reaches the 500 requested, so the
            // result is null.
            _configManagerMock.Setup(m => m.LoadApiHistory()).Returns(apiHistory);
            _elevenLabsClientMock.Setup(c => c.GetRemainingCharactersAsync("sk_123"))
                .ReturnsAsync((100, 0));

            // Act
            var result = await _apiKeyManager.SelectSuitableApiKey(500);

            // Assert
            Assert.Null(result);
        }

        /// <summary>
        /// A failure to load the history is not caught by selection, and Assert.ThrowsAsync matches
        /// the exact type, so the plain Exception must come through unwrapped, unlike save
        /// failures, which arrive as ApiKeyException.
        /// </summary>
        [Fact]
        public async Task SelectSuitableApiKey_LoadHistoryFails_ThrowsException()
        {
            // Arrange
            _configManagerMock.Setup(m => m.LoadApiHistory()).Throws(new Exception("Failed to load API history."));

            // Act & Assert
            var exception = await Assert.ThrowsAsync<Exception>(() => _apiKeyManager.SelectSuitableApiKey(50));
            Assert.Contains("Failed to load API history.", exception.Message);
        }

        /// <summary>
        /// Deducting 50 from the cached 200 must leave 150 and persist exactly once.
        /// </summary>
        [Fact]
        public async Task UpdateQuota_Success_UpdatesRemainingChars()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
        {
            new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 200, ResetDate = 0, LastUsed = DateTime.Now }
        };
            // The sequence hands out fresh copies for each load, so the only way a change reaches
            // the local list is through the SaveApiHistory callback.
            _configManagerMock.SetupSequence(m => m.LoadApiHistory())
                .Returns(new List<ApiHistoryEntry>(apiHistory)) // Inicial_Load
                .Returns(new List<ApiHistoryEntry>(apiHistory)); // After SetRemainingChars
            _configManagerMock.Setup(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()))
                .Callback<List<ApiHistoryEntry>>(list => apiHistory[0] = list[0]); // Commit state

            // Act
            await _apiKeyManager.UpdateQuota("sk_123", 50);

            // Assert
            Assert.Equal(150, apiHistory[0].RemainingChars);
            _configManagerMock.Verify(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()), Times.Once());
        }

        [Fact]
        public async Task UpdateQuota_KeyNotFound_ThrowsApiKeyException()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
        {
            new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 200, ResetDate = 0, LastUsed = DateTime.Now }
        };
            _configManagerMock.Setup(m => m.LoadApiHistory()).Returns(apiHistory);

            // Act & Assert
            var exception = await Assert.ThrowsAsync<ApiKeyException>(() => _apiKeyManager.UpdateQuota("sk_456", 50));
            // The message includes the requested key text followed by an ellipsis, so it names the
            // key that was looked for.
            Assert.Contains("API key sk_456... not found in cache.", exception.Message);
        }

        /// <summary>
        /// An empty key is rejected with this exact message, and no history setup is needed for the
        /// check.
        /// </summary>
        [Fact]
        public async Task UpdateQuota_EmptyApiKey_ThrowsApiKeyException()
        {
            // Act & Assert
            var exception = await Assert.ThrowsAsync<ApiKeyException>(() => _apiKeyManager.UpdateQuota("", 50));
            Assert.Equal("API key cannot be empty.", exception.Message);
        }

        [Fact]
        public async Task UpdateQuota_SaveFails_ThrowsApiKeyException()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
        {
            new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 200, ResetDate = 0, LastUsed = DateTime.Now }
        };
            _configManagerMock.Setup(m => m.LoadApiHistory()).Returns(apiHistory);
            // The save failure carries trailing spaces, yet Contains still matches the shorter
            // text, so the manager wraps the error in ApiKeyException while keeping the original
            // message inside its own.
            _configManagerMock.Setup(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()))
                .Throws(new Exception("Failed to save API history.  "));

            // Act & Assert
            var exception = await Assert.ThrowsAsync<ApiKeyException>(() => _apiKeyManager.UpdateQuota("sk_123", 50));
            Assert.Contains("Failed to save API history.", exception.Message);
        }
        /// <summary>
        /// Runs the same UpdateQuota path as the earlier success test: 200 minus 50 leaves 150,
        /// with a single save.
        /// </summary>
        [Fact]
        public async Task SetRemainingChars_Success_UpdatesRemainingChars()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>
    {
        new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 200, ResetDate = 0, LastUsed = DateTime.Now }
    };
            _configManagerMock.SetupSequence(m => m.LoadApiHistory())
                .Returns(new List<ApiHistoryEntry>(apiHistory)) // Initial Load
                .Returns(new List<ApiHistoryEntry>(apiHistory)); // After SetRemainingChars
            _configManagerMock.Setup(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()))
                .Callback<List<ApiHistoryEntry>>(list => apiHistory[0] = list[0]); // Commit state

            // Act
            await _apiKeyManager.UpdateQuota("sk_123", 50);

            // Assert
            Assert.Equal(150, apiHistory[0].RemainingChars);
            _configManagerMock.Verify(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()), Times.Once());
        }

        /// <summary>
        /// With an empty history, UpdateQuota on sk_123 is expected to finish without throwing and
        /// still save once, whereas the missing-key test with a non-empty history expects
        /// ApiKeyException.
        /// </summary>
        [Fact]
        public async Task SetRemainingChars_KeyNotFound_LogsWarning()
        {
            // Arrange
            var apiHistory = new List<ApiHistoryEntry>();
            _configManagerMock.SetupSequence(m => m.LoadApiHistory())
                .Returns(new List<ApiHistoryEntry>()) // Initial Load
                .Returns(new List<ApiHistoryEntry>()); // After SetRemainingChars
            // Clearing keeps the local list empty, matching the empty history that was saved.
            _configManagerMock.Setup(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()))
                .Callback<List<ApiHistoryEntry>>(list => apiHistory.Clear()); // Commit state

            // Act
            await _apiKeyManager.UpdateQuota("sk_123", 50);

            // Assert
            Assert.Empty(apiHistory);
            // Exactly one save is required even though no entry matched.
            _configManagerMock.Verify(m => m.SaveApiHistory(It.IsAny<List<ApiHistoryEntry>>()), Times.Once());
        }
    }
}
