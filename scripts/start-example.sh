#!/usr/bin/env bash
# Starts the example with all it needs: PostgreSQL and its database, the development certificate,
# the security API stand-in (stubs/SecurityApi) in the background, then the example in the foreground.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/postgres.sh welnonix_example
dotnet dev-certs https >/dev/null
dotnet build WelnoNix.Core.slnx -v q -nologo
export ASPNETCORE_ENVIRONMENT="${ASPNETCORE_ENVIRONMENT:-Development}"

dotnet run --no-build --project stubs/SecurityApi > /tmp/welnonix-security-api.log 2>&1 &
stub=$!
trap 'kill $stub 2>/dev/null' EXIT
for _ in $(seq 1 60); do
  curl -s -o /dev/null -X POST http://127.0.0.1:5090/token 2>/dev/null && break
  sleep 1
done

cat <<'URLS'
Security API stand-in: http://127.0.0.1:5090 (hub /AccessHub, sign-in POST /token; log in /tmp/welnonix-security-api.log)
Example, once it says it is listening:
  UI page      https://127.0.0.1/            (http://127.0.0.1:5100/ sends browsers there)
  API          https://127.0.0.1/Products/v1
  Scalar       https://127.0.0.1/scalar/
  Swagger UI   https://127.0.0.1/swagger/index.html
  Health       https://127.0.0.1/health
URLS
dotnet run --no-build --no-launch-profile --project example/WelnoNix.Core.Example
