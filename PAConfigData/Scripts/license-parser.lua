-- Splits a licence file into its JSON and its signature. The file is signed with an embedded
-- signature, in the format whose public key the program reads (selrevel.pub):
--   line 1: untrusted comment: ...
--   line 2: base64 of "Ed" .. key number (8 bytes) .. Ed25519 signature (64 bytes)
--   rest:   the signed licence JSON, byte for byte
-- parse_license(text) returns the JSON and the base64 of the 64-byte signature, or nil and the error.
local M = {}

local B64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/"

local function decode(s)
  s = s:gsub("[^%w%+/=]", "")
  local bits = s:gsub("=", ""):gsub(".", function(c)
    local v = B64:find(c, 1, true) - 1
    local r = ""
    for i = 5, 0, -1 do r = r .. ((v >> i) & 1) end
    return r
  end)
  bits = bits:sub(1, #bits - #bits % 8)
  return (bits:gsub("%d%d%d%d%d%d%d%d", function(b) return string.char(tonumber(b, 2)) end))
end

local function encode(s)
  local bits = s:gsub(".", function(c)
    local r, v = "", c:byte()
    for i = 7, 0, -1 do r = r .. ((v >> i) & 1) end
    return r
  end)
  local out = (bits .. "00000"):gsub("%d%d%d%d%d%d", function(b)
    local i = tonumber(b, 2) + 1
    return B64:sub(i, i)
  end)
  return out:sub(1, math.ceil(#s * 4 / 3)) .. ({ "", "==", "=" })[#s % 3 + 1]
end

function M.parse_license(text)
  local comment, sig, json = tostring(text):match("^(untrusted comment:[^\n]*)\n([^\n]+)\n(.*)$")
  if not comment then
    return nil, "not a signed licence file"
  end
  local raw = decode(sig)
  if #raw ~= 74 or raw:sub(1, 2) ~= "Ed" then
    return nil, "bad signature line"
  end
  return json, encode(raw:sub(11))
end

return M
